/*
 * Declares saving, loading and deleting the JwtModel that a sign-in produces.
 */
using SyleLin.Models;

namespace SyleLin.Services;

public interface ITokenStorage
{
	void Save(JwtModel model);
	JwtModel Load();
	void Delete();
}
