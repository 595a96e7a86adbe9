// Stand-in for the LoadingIndicators.Avalonia package (not served by any registry here): a
// spinning arc drawn while IsActive.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace LoadingIndicators.Avalonia;

public enum LoadingIndicatorMode
{
	Arc
}

public class LoadingIndicator : Control
{
	public static readonly StyledProperty<bool> IsActiveProperty =
		AvaloniaProperty.Register<LoadingIndicator, bool>(nameof(IsActive), true);

	public static readonly StyledProperty<LoadingIndicatorMode> ModeProperty =
		AvaloniaProperty.Register<LoadingIndicator, LoadingIndicatorMode>(nameof(Mode));

	static LoadingIndicator() => AffectsRender<LoadingIndicator>(IsActiveProperty, ModeProperty);

	public bool IsActive
	{
		get => GetValue(IsActiveProperty);
		set => SetValue(IsActiveProperty, value);
	}

	public LoadingIndicatorMode Mode
	{
		get => GetValue(ModeProperty);
		set => SetValue(ModeProperty, value);
	}

	/// <summary>
	/// Render draws one white arc whatever Mode holds, while the LoadingIndicators.Avalonia package
	/// offers several modes, each drawn as its own animation.
	/// </summary>
	public override void Render(DrawingContext context)
	{
		if (!IsActive) return;
		var radius = Math.Min(Bounds.Width, Bounds.Height) / 2 - 3;
		var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
		// One turn a second, drawn as three quarters of a circle.
		var start = Environment.TickCount64 % 1000 / 1000.0 * 2 * Math.PI;
		Point At(double angle) => center + new Vector(Math.Cos(angle), Math.Sin(angle)) * radius;
		var arc = new StreamGeometry();
		using (var geometry = arc.Open())
		{
			geometry.BeginFigure(At(start), false);
			geometry.ArcTo(At(start + 1.5 * Math.PI), new Size(radius, radius), 0, true, SweepDirection.Clockwise);
		}
		context.DrawGeometry(null, new Pen(Brushes.White, 4), arc);
		TopLevel.GetTopLevel(this)?.RequestAnimationFrame(_ => InvalidateVisual());
	}
}
