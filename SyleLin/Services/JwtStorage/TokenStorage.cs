/*
 * Keeps one JwtModel in a file in the app data directory, written as JSON and encrypted with an
 * ASP.NET Core data protector. Save, Load and Delete all use the same path and protector, so Load
 * can only read what Save wrote.
 */
using System.IO;
using SketchyLibrary;
using System.Text.Json;
using SketchyLibrary.Services.Logger;
using SyleLin.Models;
using Microsoft.AspNetCore.DataProtection;
using SyleLin.Services;

namespace SyleLin.Services.JwtStorage;
public class TokenStorage : ITokenStorage
{
    private readonly string _appFolder;
    private readonly string _filePath;
    private readonly IDataProtector _protector;
    
    public TokenStorage()
    {
        _appFolder      = SketchyHelpers.AppDataDirectory;
        _filePath       = Path.Combine(_appFolder, "jwt.sec");
        
        // Load can only unprotect a saved file if the provider name and protector purpose are the
        // same as when it was written; changing either makes existing files unreadable.
        var dpProvider  = DataProtectionProvider.Create("LorreMex");
        _protector      = dpProvider.CreateProtector("JwtStorage");
    }

    public void Save(JwtModel model)
    {
        Directory.CreateDirectory(_appFolder);
        SketchyLogger.Log().Information("Saved JWT.sec");
        var jsonString  = JsonSerializer.Serialize(model);
        var protectedText = _protector.Protect(jsonString);
        File.WriteAllText(_filePath, protectedText);
    }
    
    public JwtModel Load()
    {
        // With no file, Load returns null instead of throwing.
        if (!File.Exists(_filePath)) return null;
        SketchyLogger.Log().Information("Loaded JWT.sec");
        var protectedText   = File.ReadAllText(_filePath);
        var unprotectedText = _protector.Unprotect(protectedText);
        return JsonSerializer.Deserialize<JwtModel>(unprotectedText);
    }

    public void Delete()
    {
        if(File.Exists(_filePath)) File.Delete(_filePath);
    }
    
    
}
