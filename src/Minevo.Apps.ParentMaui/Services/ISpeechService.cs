namespace Minevo.Apps.ParentMaui.Services;

/// <summary>تحويل نص الملخص إلى صوت محلياً (عند وجود خدمة صوت على الجهاز).</summary>
public interface ISpeechService
{
    /// <summary>
    /// True while speech started by SpeakAsync is still running.
    /// </summary>
    bool IsSpeaking { get; }
    Task SpeakAsync(string text);
    void Stop();
}
