/*
 * Keeps the chosen class id and name in device preferences so the choice survives restarts;
 * ClassId re-parses the stored text on each read and is null when it is absent or unparsable.
 */
namespace Minevo.Apps.SupervisorMaui.Services;

/// <summary>الفصل المحدد حالياً، محفوظ في التفضيلات (لا تستعمله صفحات المراقب بعد).</summary>
public sealed class SelectedClassContext
{
    private const string KeyId = "minevo_selected_class_id", KeyName = "minevo_selected_class_name";

    public Guid? ClassId => Guid.TryParse(Preferences.Default.Get(KeyId, ""), out var id) ? id : null;
    public string? ClassName => ClassId is null ? null : Preferences.Default.Get(KeyName, "");
    /// <summary>
    /// A stored empty Guid parses but still counts as no class.
    /// </summary>
    public bool HasClass => ClassId is { } g && g != Guid.Empty;

    public void Select(Guid id, string name) { Preferences.Default.Set(KeyId, id.ToString()); Preferences.Default.Set(KeyName, name); }
    public void Clear() { Preferences.Default.Remove(KeyId); Preferences.Default.Remove(KeyName); }
}
