/*
 * Android launcher activity for the MAUI app; the listed configuration changes are passed to the
 * activity instead of restarting it.
 */
using Android.App;
using Android.Content.PM;

namespace Minevo.Apps.TeacherMaui;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
