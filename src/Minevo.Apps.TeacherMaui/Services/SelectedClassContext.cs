using System.Text.RegularExpressions;

namespace Minevo.Apps.TeacherMaui.Services;

/// <summary>
/// الفصل المحدد حالياً عند المعلم (مع الصف لتفعيل تخزين كلمات المرور الصغير).
/// </summary>
public sealed class SelectedClassContext
{
    private const string KeyId = "minevo_selected_class_id";
    private const string KeyName = "minevo_selected_class_name";
    private const string KeyGrade = "minevo_selected_class_grade";

    public Guid? ClassId { get; private set; }
    public string? ClassName { get; private set; }

    /// <summary>
    /// الصف الدراسي (0=تحضيري، 1..5). قد يكون null.
    /// </summary>
    public int? GradeLevel { get; private set; }

    /// <summary>
    /// يعيد الصف الفعّال للفصل: يُخمَّن أولاً من اسم الفصل عبر <see cref="InferGrade"/>،
    /// وإن تعذّر ذلك يُستخدم الحقل المحفوظ.
    /// </summary>
    public int? EffectiveGradeLevel => InferGrade(ClassName) ?? GradeLevel;

    public void Load()
    {
        var idRaw = Preferences.Default.Get(KeyId, string.Empty);
        // Nothing is restored when the stored id is missing or does not parse, so the state stays
        // empty.
        if (Guid.TryParse(idRaw, out var id))
        {
            ClassId = id;
            ClassName = Preferences.Default.Get(KeyName, string.Empty);
            // -1 marks "no stored grade", because stored grades are never negative.
            var grade = Preferences.Default.Get(KeyGrade, -1);
            // إن لم يُعرَّف صف صريحاً خمّن من الاسم وخزّنه.
            GradeLevel = grade >= 0 ? grade : InferGrade(ClassName);
            // The inferred grade is written back, so later loads read it from storage rather than
            // inferring again.
            if (GradeLevel is int g)
                Preferences.Default.Set(KeyGrade, g); // ترقية التخمين إلى قيمة محفوظة.
        }
    }

    /// <summary>
    /// حفظ الفصل المحدّد مع صفّه.
    /// </summary>
    public void Select(Minevo.Apps.ApiClient.ClassRoomDto c) =>
        Select(c.Id, c.Name, c.GradeLevel);

    /// <summary>
    /// حفظ فصل بالمعرّف والاسم.
    /// يُخمّن الصف من الاسم عند عدم توفّر الحقل.
    /// </summary>
    public void Select(Guid id, string name, int? grade = null)
    {
        ClassId = id;
        ClassName = name;
        GradeLevel = grade ?? InferGrade(name);
        Preferences.Default.Set(KeyId, id.ToString());
        Preferences.Default.Set(KeyName, name);
        // Removing the key stops a previous class's grade from being loaded with this class.
        if (GradeLevel is int g)
            Preferences.Default.Set(KeyGrade, g);
        else
            Preferences.Default.Remove(KeyGrade);
    }

    public void Clear()
    {
        ClassId = null;
        ClassName = null;
        GradeLevel = null;
        Preferences.Default.Remove(KeyId);
        Preferences.Default.Remove(KeyName);
        Preferences.Default.Remove(KeyGrade);
    }

    /// <summary>
    /// يستنتج الصف من اسم الفصل.
    /// إن تعذر الاستنتاج عاد null ولا يفرض صفاً احتياطياً.
    /// </summary>
    public static int? InferGrade(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        if (name.Contains("تحضيري", StringComparison.OrdinalIgnoreCase))
            return 0;
        // Matches before the digit fallback, so a name holding both a grade word and a digit takes
        // the word's grade; the checks run in order and the first match wins.
        if (name.Contains("الأولى", StringComparison.Ordinal) || name.Contains("اولى", StringComparison.Ordinal) || name.Contains("أولى", StringComparison.Ordinal))
            return 1;
        if (name.Contains("الثانية", StringComparison.Ordinal))
            return 2;
        if (name.Contains("الثالثة", StringComparison.Ordinal))
            return 3;
        if (name.Contains("الرابعة", StringComparison.Ordinal))
            return 4;
        if (name.Contains("الخامسة", StringComparison.Ordinal))
            return 5;
        // Only the first digit counts: "فصل 3" gives 3, while "فصل 12" reads 1 and "7ب" reads 7,
        // which falls outside 0..5 and returns null.
        var m = Regex.Match(name, @"(\d)");
        if (m.Success && int.TryParse(m.Groups[1].Value, out var d) && d >= 0 && d <= 5)
            return d;
        return null;
    }

    /// <summary>
    /// Guid.Empty is treated the same as no class being selected.
    /// </summary>
    public bool HasClass => ClassId is { } g && g != Guid.Empty;
}
