/*
 * Reads text aloud through MAUI's TextToSpeech. Each SpeakAsync call stops any current speech and
 * strips the text down. It then looks for an Arabic locale, or failing that one whose country is
 * DZ, and speaks under its own CancellationTokenSource. Stop cancels whichever source is current
 * and clears IsSpeaking. The finally block only resets the flag if no newer call has replaced
 * _cts.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Maui.Media;

namespace Minevo.Apps.ParentMaui.Services;

public sealed class MauiSpeechService : ISpeechService
{
    private CancellationTokenSource? _cts;

    public bool IsSpeaking { get; private set; }

    public async Task SpeakAsync(string text)
    {
        // Stopping first keeps at most one utterance in progress.
        Stop();
        var spoken = Clean(text);
        // Text that is blank after cleaning returns early; IsSpeaking is already false from Stop.
        if (string.IsNullOrWhiteSpace(spoken)) return;

        var cts = _cts = new CancellationTokenSource();
        IsSpeaking = true;
        try
        {
            Locale? ar = null;
            try
            {
                var locales = await TextToSpeech.Default.GetLocalesAsync();
                // A null result leaves Locale unset, so the device's default voice is used.
                ar = locales.FirstOrDefault(l => (l.Language ?? "").StartsWith("ar", StringComparison.OrdinalIgnoreCase))
                     ?? locales.FirstOrDefault(l => (l.Country ?? "").Equals("DZ", StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                // fallback: سرد الافتراضي للجهاز
            }

            var opts = new SpeechOptions { Locale = ar, Pitch = 1.02f, Volume = 1f };
            // The call's own source: Stop may have cleared _cts (or a newer call replaced it) meanwhile.
            await TextToSpeech.Default.SpeakAsync(spoken, opts, cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // A newer call that replaced _cts owns the flag now.
            if (_cts == cts) IsSpeaking = false;
        }
    }

    public void Stop()
    {
        // Exceptions from Cancel are swallowed so Stop can always reset state.
        try { _cts?.Cancel(); } catch { }
        _cts = null;
        IsSpeaking = false;
    }

    /// <summary>منع قراءة الإسقاط/الرموز وإبقاء النص خفيفاً.</summary>
    private static string Clean(string text)
    {
        var t = text;
        // Surrogate pairs, which are characters outside the Basic Multilingual Plane such as most
        // emoji, become spaces.
        t = Regex.Replace(t, @"[\uD800-\uDBFF][\uDC00-\uDFFF]", " ");
        // Markdown punctuation becomes spaces so it is not spoken.
        t = Regex.Replace(t, "[#*_`~>\\[\\]()]", " ");
        t = t.Replace("⚠\uFE0F", "تنبيه: ").Replace("✏\uFE0F", "").Replace("📝", "");
        // Runs of whitespace left by the replacements above collapse to a single space.
        t = Regex.Replace(t, @"\s{2,}", " ").Trim();
        const int max = 1800;
        // For example, a 2000-character text keeps only its first 1800 characters.
        return t.Length <= max ? t : t[..max];
    }
}
