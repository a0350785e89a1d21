namespace Minevo.Apps.TeacherMaui;

public class App : Application
{
    // MainPage hides the bar of the NavigationPage it sits in; the QR scanner is pushed modally on it.
    protected override Window CreateWindow(IActivationState? activationState) => new(new NavigationPage(new MainPage()));
}
