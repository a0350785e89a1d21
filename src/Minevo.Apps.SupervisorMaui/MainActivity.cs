/*
 * Android launcher activity hosting the MAUI app. The listed configuration changes are handled in
 * place, so the activity is not recreated.
 */
using Android.App;
using Android.Content.PM;
using Microsoft.Maui;

namespace Minevo.Apps.SupervisorMaui;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
        | ConfigChanges.UiMode | ConfigChanges.ScreenLayout
        | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity { }
