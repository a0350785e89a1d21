/*
 * Opens every application window on a new MainPage.
 */
namespace Minevo.Apps.ParentMaui;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage());
}
