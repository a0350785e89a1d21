/*
 * Holds the currently selected child in memory and mirrors it to Preferences under fixed keys, so
 * the choice survives an app restart or reload. LoadFromPreferences restores the stored values.
 * Select, SelectId and Clear update memory and storage together, and then raise Changed.
 */
using Minevo.Apps.ApiClient;
using Microsoft.Maui.Storage;

namespace Minevo.Apps.ParentMaui.Services;

public sealed class SelectedChildContext
{
    private const string KeyId = "minevo_selected_child_id";
    private const string KeyName = "minevo_selected_child_name";
    private const string KeyGrade = "minevo_selected_child_grade";
    private const string KeyClass = "minevo_selected_child_class";
    private const string KeyClassId = "minevo_selected_child_class_id";

    public Guid? ChildId { get; private set; }
    public string? DisplayName { get; private set; }
    public string? GradeLabel { get; private set; }
    public string? ClassName { get; private set; }
    public Guid? ClassRoomId { get; private set; }

    public event Action? Changed;

    public void LoadFromPreferences()
    {
        var raw = Preferences.Default.Get(KeyId, "");
        // If the stored id is missing or does not parse, every property keeps its current value.
        if (Guid.TryParse(raw, out var id))
        {
            ChildId = id;
            DisplayName = Preferences.Default.Get(KeyName, "طفلي");
            GradeLabel = Preferences.Default.Get(KeyGrade, "");
            ClassName = Preferences.Default.Get(KeyClass, "");
            var cid = Preferences.Default.Get(KeyClassId, "");
            // ClassRoomId is only updated when the stored value parses.
            if (Guid.TryParse(cid, out var cg)) ClassRoomId = cg;
        }
    }

    public void Select(StudentDto s)
    {
        ChildId = s.Id;
        // Trim removes the stray space when a name part is missing, e.g. "Sara" and null give
        // "Sara".
        DisplayName = $"{s.FirstName} {s.LastName}".Trim();
        // GradeLevel 2 gives the year text with 2; a level of 0 or less falls back to the class
        // name, or an empty string.
        GradeLabel = s.GradeLevel > 0 ? $"السنة {s.GradeLevel}" : s.ClassName ?? "";
        ClassName = s.ClassName;
        ClassRoomId = s.ClassRoomId;

        Preferences.Default.Set(KeyId, s.Id.ToString());
        Preferences.Default.Set(KeyName, DisplayName);
        Preferences.Default.Set(KeyGrade, GradeLabel ?? "");
        Preferences.Default.Set(KeyClass, ClassName ?? "");
        // The key is removed when there is no classroom, so a previous child's classroom id is not
        // restored later.
        if (s.ClassRoomId is { } cr) Preferences.Default.Set(KeyClassId, cr.ToString());
        else Preferences.Default.Remove(KeyClassId);
        Changed?.Invoke();
    }

    /// <summary>
    /// Changes only the id and, when given, the name; grade, class and classroom keep their earlier
    /// values.
    /// </summary>
    public void SelectId(Guid id, string? displayName = null)
    {
        if (id == Guid.Empty) return;
        ChildId = id;
        if (!string.IsNullOrWhiteSpace(displayName)) DisplayName = displayName.Trim();
        Preferences.Default.Set(KeyId, id.ToString());
        // A blank name is never written, so any earlier stored name stays.
        if (!string.IsNullOrWhiteSpace(DisplayName))
            Preferences.Default.Set(KeyName, DisplayName!);
        Changed?.Invoke();
    }

    public void Clear()
    {
        ChildId = null;
        DisplayName = GradeLabel = ClassName = null;
        ClassRoomId = null;
        Preferences.Default.Remove(KeyId);
        Preferences.Default.Remove(KeyName);
        Preferences.Default.Remove(KeyGrade);
        Preferences.Default.Remove(KeyClass);
        Preferences.Default.Remove(KeyClassId);
        Changed?.Invoke();
    }

    /// <summary>
    /// Guid.Empty counts as no child, matching SelectId's refusal of it.
    /// </summary>
    public bool HasChild => ChildId.HasValue && ChildId != Guid.Empty;
}
