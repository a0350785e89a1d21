namespace Minevo.Apps.SupervisorMaui;

public class App : Application
{
    // The Blazor layout draws its own menu; the QR scanner is pushed modally on MainPage.
    protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage());
}
