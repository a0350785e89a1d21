/*
 * Attendance page where a teacher identifies a class or a student by camera scan, typed code or
 * dropdown, then records attendance and day events for one or many students. Every identification
 * route ends in IdentifyCode or LoadPickedClass, which fill _class (the roster) and _student (the
 * focused student) and save the class in SelectedClassContext so the page reopens on it. Roster
 * chips toggle membership in _selected and also focus that student; Act records one action for
 * _student, and Bulk replays Act for each selected id. Guardian names and photos are fetched
 * lazily per student and cached for the page's lifetime.
 */
#pragma warning disable 1591
namespace Minevo.Apps.TeacherMaui.Components.Pages {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Routing;
    using Minevo.Apps.ApiClient;
    using Minevo.Apps.TeacherMaui;
    using Minevo.Apps.TeacherMaui.Components;
    using Minevo.Apps.TeacherMaui.Services;
    
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/attendance/scan")]
    public class AttendanceScan : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Draws the page from the current field values; handlers below change those fields and the
        /// component re-renders after each event, so the markup always reflects _class, _student,
        /// _selected and the two message fields.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "minevo-page");
            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(4, "style", "margin-bottom:12px");
            // Back button returns to the app root without forcing a full reload.
            __builder.AddAttribute(5, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 33 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                    () => Nav.NavigateTo("/", false)

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(6, "رجوع");
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\n    ");
            __builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">مسح QR</h1>\n    ");
            __builder.AddMarkupContent(9, "<p class=\"minevo-sub\">امسح بطاقة القسم مرة واحدة، أو اختر القسم ثم حدّد الكل أو أشخاصاً</p>\n\n    ");
            __builder.OpenElement(10, "button");
            __builder.AddAttribute(11, "class", "minevo-btn ok");
            // Scan and identify buttons are disabled while _busy is true, which Scan, Identify and
            // Act set for the length of their server calls.
            __builder.AddAttribute(12, "disabled", 
#nullable restore
#line 37 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                       _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(13, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 37 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                           Scan

#line default
#line hidden
#nullable disable
            ));
            // Label switches to the scanning text while the camera call is pending.
            __builder.AddContent(14, 
#nullable restore
#line 37 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                 _busy ? "جاري المسح..." : "فتح الكاميرا"

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\n\n    ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "minevo-field");
            __builder.AddAttribute(18, "style", "margin-top:16px");
            __builder.AddMarkupContent(19, "<label>أو أدخل الرمز يدوياً</label>\n        ");
            __builder.OpenElement(20, "input");
            __builder.AddAttribute(21, "placeholder", "CLS-… أو STUDENT-DEMO-001");
            __builder.AddAttribute(22, "value", 
#nullable restore
#line 39 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                         _code

#line default
#line hidden
#nullable disable
            );
            // Binding fires on the change event, so _code is updated when the field is committed
            // rather than on each keystroke; Identify reads the committed value.
            __builder.AddAttribute(23, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _code = __value, _code, global::System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\n    ");
            __builder.OpenElement(25, "button");
            __builder.AddAttribute(26, "class", "minevo-btn");
            __builder.AddAttribute(27, "disabled", 
#nullable restore
#line 41 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                       _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(28, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 41 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                           Identify

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(29, "فتح القسم / التلميذ");
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\n\n    ");
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "minevo-field");
            __builder.AddAttribute(33, "style", "margin-top:14px");
            __builder.AddMarkupContent(34, "<label>أو اختر القسم من القائمة</label>\n        ");
            __builder.OpenElement(35, "select");
            // The dropdown value is the class id as text; an empty string selects the placeholder
            // option.
            __builder.AddAttribute(36, "value", 
#nullable restore
#line 44 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                 _pickClass

#line default
#line hidden
#nullable disable
            );
            // On change the new value is stored in _pickClass first and only then does
            // LoadPickedClass run, so it always reads the just-picked id.
            __builder.AddAttribute(37, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(callback: __value => { _pickClass = __value; return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(callback: LoadPickedClass); }, value: _pickClass), _pickClass));
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(38, "option");
            // Placeholder with an empty value; choosing it makes Guid.TryParse fail in
            // LoadPickedClass, which then leaves the current roster on screen.
            __builder.AddAttribute(39, "value");
            __builder.AddMarkupContent(40, "— اختر القسم —");
            __builder.CloseElement();
            
#nullable restore
#line 46 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
             // One option per class loaded at start; a class that has a QR code shows it after a
             // dot following the name.
             foreach (var c in _classes)
            {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(41, "option");
                __builder.AddAttribute(42, "value", 
#nullable restore
#line 48 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                  c.Id

#line default
#line hidden
#nullable disable
                );
                __builder.AddContent(43, 
#nullable restore
#line 48 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                        c.Name

#line default
#line hidden
#nullable disable
                );
                __builder.AddContent(44, " ");
                __builder.AddContent(45, 
#nullable restore
#line 48 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                               string.IsNullOrWhiteSpace(c.QrCode) ? "" : "· " + c.QrCode

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 49 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 51 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
     // Roster card appears only once a class has been resolved by the server or built locally by
     // LoadPickedClass.
     if (_class is not null)
    {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "minevo-card");
            __builder.AddAttribute(48, "style", "margin-top:14px");
            __builder.OpenElement(49, "h2");
            __builder.AddMarkupContent(50, "قسم: ");
            __builder.AddContent(51, 
#nullable restore
#line 53 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                   _class.ClassName

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\n            ");
            __builder.AddMarkupContent(53, "<p class=\"hint\">حدّد الكل أو اختر تلاميذ — تظهر الصورة واسم الولي. اضغط التلميذ لتسجيل حالته أو فتح ملفه.</p>\n            ");
            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", "minevo-actions");
            __builder.AddAttribute(56, "style", "margin-bottom:10px");
            __builder.OpenElement(57, "button");
            __builder.AddAttribute(58, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(59, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 56 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        ToggleSelectAll

#line default
#line hidden
#nullable disable
            ));
            // Label compares the selection size with RosterCount: with a roster of 4 and 4
            // selected it offers to clear, with 3 selected it offers to select all.
            __builder.AddContent(60, 
#nullable restore
#line 56 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                   _selected.Count == RosterCount ? "إلغاء تحديد الكل" : "تحديد الكل"

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\n                ");
            __builder.OpenElement(62, "button");
            __builder.AddAttribute(63, "class", "minevo-btn ok sm");
            // Bulk buttons stay disabled while busy or when nothing is selected, so Bulk is never
            // started here with an empty selection.
            __builder.AddAttribute(64, "disabled", 
#nullable restore
#line 57 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy || _selected.Count == 0

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(65, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 57 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                                          () => Bulk("in")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(66, "حاضر للمحددين");
            __builder.CloseElement();
            __builder.AddMarkupContent(67, "\n                ");
            __builder.OpenElement(68, "button");
            __builder.AddAttribute(69, "class", "minevo-btn warn sm");
            __builder.AddAttribute(70, "disabled", 
#nullable restore
#line 58 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy || _selected.Count == 0

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(71, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 58 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                                          () => Bulk("late")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(72, "متأخر");
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\n                ");
            __builder.OpenElement(74, "button");
            __builder.AddAttribute(75, "class", "minevo-btn danger sm");
            __builder.AddAttribute(76, "disabled", 
#nullable restore
#line 59 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy || _selected.Count == 0

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(77, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 59 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                                          () => Bulk("absent")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(78, "غائب");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\n            ");
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "av-grid");
            
#nullable restore
#line 62 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                 // A null roster renders no chips; each chip shows photo or initial, full name,
                 // guardian and the last known status.
                 foreach (var r in _class.Roster ?? new())
                {
                    var sel = _selected.Contains(r.StudentId);
                    // Guardian name prefers the value carried in the roster row and falls back to
                    // the cache filled by EnrichOne, which may still be missing or empty.
                    var guardian = !string.IsNullOrWhiteSpace(r.GuardianName)
                        ? r.GuardianName
                        : _guardians.GetValueOrDefault(r.StudentId);

#line default
#line hidden
#nullable disable
                __builder.OpenElement(82, "button");
                __builder.AddAttribute(83, "type", "button");
                // Selected chips get the extra on class.
                __builder.AddAttribute(84, "class", "av-chip " + (
#nullable restore
#line 67 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                 sel ? "on" : ""

#line default
#line hidden
#nullable disable
                ));
                // Clicking a chip both toggles its selection and makes that student the focus of
                // the single-student card.
                __builder.AddAttribute(85, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 67 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                           () => ToggleOne(r)

#line default
#line hidden
#nullable disable
                ));
                __builder.OpenElement(86, "div");
                __builder.AddAttribute(87, "class", "c");
#nullable restore
#line 69 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                         // PhotoOf decides between image and initial; it returns null for broken,
                         // blank or avatar photos, which shows the initial instead.
                         if (!string.IsNullOrWhiteSpace(PhotoOf(r)))
                        {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(88, "img");
                __builder.AddAttribute(89, "src", 
#nullable restore
#line 71 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                PhotoOf(r)

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(90, "alt", "");
                // If the image fails to load, HidePhoto marks the student so the next render falls
                // back to the initial letter.
                __builder.AddAttribute(91, "onerror", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, 
#nullable restore
#line 71 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                                       () => HidePhoto(r.StudentId)

#line default
#line hidden
#nullable disable
                ));
                __builder.CloseElement();
#nullable restore
#line 72 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(92, "span");
                // First character of the first name stands in for a missing photo.
                __builder.AddContent(93, 
#nullable restore
#line 74 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                 r.FirstName.FirstOrDefault()

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 75 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                        }

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddMarkupContent(94, "\n                        ");
                __builder.OpenElement(95, "small");
                __builder.AddContent(96, 
#nullable restore
#line 77 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                        r.FirstName

#line default
#line hidden
#nullable disable
                );
                __builder.AddContent(97, " ");
                __builder.AddContent(98, 
#nullable restore
#line 77 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                              r.LastName

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 78 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                         // Guardian line appears only for a non-blank name; EnrichOne stores an
                         // empty string when no guardian is found.
                         if (!string.IsNullOrWhiteSpace(guardian))
                        {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(99, "small");
                __builder.AddAttribute(100, "style", "color:#5a6f68;font-weight:700");
                __builder.AddMarkupContent(101, "ولي: ");
                __builder.AddContent(102, 
#nullable restore
#line 79 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                   guardian

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 80 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                        }

#line default
#line hidden
#nullable disable
                __builder.OpenElement(103, "span");
                // Classes and label come from StatusCss and StatusAr; rows built locally carry the
                // status None, which maps to no class and the not-recorded label.
                __builder.AddAttribute(104, "class", "st " + (
#nullable restore
#line 81 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                         StatusCss(r.Status)

#line default
#line hidden
#nullable disable
                ));
                __builder.AddContent(105, 
#nullable restore
#line 81 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                             StatusAr(r.Status)

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 83 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 85 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 87 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
     // Single-student card, shown whenever _student is set by a student scan, a chip click or the
     // last Bulk iteration.
     if (_student is not null)
    {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(106, "div");
            __builder.AddAttribute(107, "class", "minevo-card");
            __builder.AddAttribute(108, "style", "margin-top:14px");
            __builder.OpenElement(109, "h2");
            __builder.AddContent(110, 
#nullable restore
#line 90 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                   _student.FirstName

#line default
#line hidden
#nullable disable
            );
            __builder.AddContent(111, " ");
            __builder.AddContent(112, 
#nullable restore
#line 90 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                       _student.LastName

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
#nullable restore
#line 91 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
             // Only the cache is consulted here, not the roster row; Enrich copies row guardian
             // names into the cache, so both sources end up here.
             if (_guardians.TryGetValue(_student.Id, out var gn) && !string.IsNullOrWhiteSpace(gn))
            {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(113, "p");
                __builder.AddAttribute(114, "class", "hint");
                __builder.AddMarkupContent(115, "ولي الأمر: ");
                __builder.AddContent(116, 
#nullable restore
#line 93 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                 gn

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 94 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.OpenElement(117, "div");
            __builder.AddAttribute(118, "class", "minevo-actions");
            __builder.OpenElement(119, "button");
            __builder.AddAttribute(120, "class", "minevo-btn ok sm");
            __builder.AddAttribute(121, "disabled", 
#nullable restore
#line 96 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy

#line default
#line hidden
#nullable disable
            );
            // Each action button calls Act with a fixed kind string; Act's switch must use the
            // same strings, or the click only toggles _busy.
            __builder.AddAttribute(122, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 96 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                  () => Act("in")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(123, "حاضر");
            __builder.CloseElement();
            __builder.AddMarkupContent(124, "\n                ");
            __builder.OpenElement(125, "button");
            __builder.AddAttribute(126, "class", "minevo-btn warn sm");
            __builder.AddAttribute(127, "disabled", 
#nullable restore
#line 97 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(128, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 97 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                   () => Act("late")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(129, "متأخر");
            __builder.CloseElement();
            __builder.AddMarkupContent(130, "\n                ");
            __builder.OpenElement(131, "button");
            __builder.AddAttribute(132, "class", "minevo-btn danger sm");
            __builder.AddAttribute(133, "disabled", 
#nullable restore
#line 98 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(134, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 98 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                   () => Act("absent")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(135, "غائب");
            __builder.CloseElement();
            __builder.AddMarkupContent(136, "\n                ");
            __builder.OpenElement(137, "button");
            __builder.AddAttribute(138, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(139, "disabled", 
#nullable restore
#line 99 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(140, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 99 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                   () => Act("out")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(141, "خرج من القسم");
            __builder.CloseElement();
            __builder.AddMarkupContent(142, "\n                ");
            __builder.OpenElement(143, "button");
            __builder.AddAttribute(144, "class", "minevo-btn soft sm");
            __builder.AddAttribute(145, "disabled", 
#nullable restore
#line 100 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                         _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(146, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 100 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                  () => Act("bath-out")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(147, "الحمام");
            __builder.CloseElement();
            __builder.AddMarkupContent(148, "\n                ");
            __builder.OpenElement(149, "button");
            __builder.AddAttribute(150, "class", "minevo-btn soft sm");
            __builder.AddAttribute(151, "disabled", 
#nullable restore
#line 101 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                         _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(152, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 101 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                  () => Act("meal-in")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(153, "المطعم");
            __builder.CloseElement();
            __builder.AddMarkupContent(154, "\n                ");
            __builder.OpenElement(155, "button");
            __builder.AddAttribute(156, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(157, "disabled", 
#nullable restore
#line 102 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                        _busy

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(158, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 102 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                                  () => Act("medical")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(159, "طبيب");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(160, "\n            ");
            __builder.OpenElement(161, "button");
            __builder.AddAttribute(162, "class", "minevo-btn");
            __builder.AddAttribute(163, "style", "margin-top:10px");
            // Opens the full file page for _student.Id.
            __builder.AddAttribute(164, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 104 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                                    OpenFile

#line default
#line hidden
#nullable disable
            ));
            __builder.AddMarkupContent(165, "الملف الكامل للتلميذ");
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 106 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 107 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
     // Success and error banners can both be visible at once, since some paths set only one of the
     // two fields.
     if (!string.IsNullOrEmpty(_ok))
    {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(166, "div");
            __builder.AddAttribute(167, "class", "minevo-ok");
            __builder.AddContent(168, 
#nullable restore
#line 109 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                 _ok

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
#nullable restore
#line 110 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 111 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
     if (!string.IsNullOrEmpty(_error))
    {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(169, "div");
            __builder.AddAttribute(170, "class", "minevo-err");
            __builder.AddContent(171, 
#nullable restore
#line 113 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
                  _error

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
#nullable restore
#line 114 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
    }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 116 "Minevo.Apps.TeacherMaui/Components/Pages/AttendanceScan.razor"
       
    /// <summary>
    /// True while a scan, identify or attendance action is in flight; it only disables buttons and
    /// does not block chip clicks or the dropdown.
    /// </summary>
    private bool _busy;
    private string? _ok;
    private string? _error;
    /// <summary>
    /// The focused student and the target of Act and OpenFile; IdentifyCode clears it first, so a
    /// class scan hides any earlier student card.
    /// </summary>
    private StudentDto? _student;
    /// <summary>
    /// Displayed class and roster, either as returned by the server resolve or built from
    /// _students; rows are replaced in place by MergePhotos and TouchRoster.
    /// </summary>
    private QrResolveResult? _class;
    private string _code = "";
    /// <summary>
    /// Current dropdown value as class id text; set by the select, by class and student scans, and
    /// by OnInitializedAsync from the saved class.
    /// </summary>
    private string _pickClass = "";
    /// <summary>
    /// Classes and students are loaded once in OnInitializedAsync and not refreshed;
    /// LoadPickedClass and MergePhotos read them.
    /// </summary>
    private List<ClassRoomDto> _classes = new();
    private List<StudentDto> _students = new();
    /// <summary>
    /// Student ids chosen for Bulk; replaced with a new set on every class change so a selection
    /// never carries across classes.
    /// </summary>
    private HashSet<Guid> _selected = new();
    /// <summary>
    /// Guardian name per student id; an empty string means looked up with no result, and EnrichOne
    /// treats any key as done, so each student is fetched at most once.
    /// </summary>
    private Dictionary<Guid, string> _guardians = new();
    /// <summary>
    /// Students whose photo failed to load or came back empty; PhotoOf returns null for them for
    /// the rest of the page's life.
    /// </summary>
    private HashSet<Guid> _brokenPhoto = new();
    /// <summary>
    /// Photo data URLs fetched by LoadPhotoAsync; once present, PhotoOf returns them instead of the
    /// server URL.
    /// </summary>
    private readonly Dictionary<Guid, string> _photoCache = new();

    /// <summary>
    /// Roster size, or 0 when no class or roster is loaded; used only for the select-all label.
    /// </summary>
    int RosterCount => _class?.Roster?.Count ?? 0;

    /// <summary>
    /// Loads classes and students before restoring the saved class, because LoadPickedClass looks
    /// the id up in _classes and builds its fallback roster from _students.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _classes = await Api.GetClassesAsync() ?? new();
            _students = await Api.GetStudentsAsync() ?? new();
            if (ClassCtx.HasClass)
            {
                // ClassId is non-null here since HasClass checked it, so this is plain Guid text
                // that TryParse in LoadPickedClass accepts.
                _pickClass = ClassCtx.ClassId.ToString();
                await LoadPickedClass();
            }
        }
        catch (System.Net.Http.HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            // An expired session sends the user to the login route; any other failure is shown
            // through Friendly.
            _error = "انتهت الجلسة — سجّل الدخول مجدداً";
            Nav.NavigateTo("/login");
        }
        catch (Exception ex) { _error = Friendly(ex); }
    }

    /// <summary>
    /// Shows the class named by _pickClass, preferring the server's resolved roster and falling
    /// back to one built locally; an unparsable id or one not in _classes returns with the screen
    /// unchanged.
    /// </summary>
    private async Task LoadPickedClass()
    {
        if (!Guid.TryParse(_pickClass, out var cid)) return;
        var cls = _classes.FirstOrDefault(c => c.Id == cid);
        if (cls is null) return;
        // The choice is saved before any network call, so it persists even when resolving fails.
        ClassCtx.Select(cid, cls.Name);
        if (!string.IsNullOrWhiteSpace(cls.QrCode))
        {
            // The server result is kept only when it resolves to this same class; a null result, a
            // student or staff code, another class or an exception all fall through to the local
            // roster, and IdentifyCode may already have set a message by then.
            try { await IdentifyCode(cls.QrCode); if (_class?.ClassRoomId == cid) return; }
            catch { /* build from students below */ }
        }

        // Local fallback: every student whose ClassRoomId matches, with status None, the photo
        // from the student list and no guardian; for example 30 loaded students with two in this
        // class give a two-row roster.
        _selected = new();
        var roster = _students.Where(s => s.ClassRoomId == cid)
            .Select(s => new QrResolveRosterStudentDto(s.Id, s.FirstName, s.LastName, "None", s.PhotoUrl, null)).ToList();
        // The fallback result carries kind Class, the class QR code or an empty string, the class
        // id, its name and the roster.
        _class = new QrResolveResult("Class", cls.QrCode ?? "", null, null, cid, cls.Name, null, null, roster);
        // Guardians are fetched one student at a time, so n students not yet cached cost n
        // sequential requests.
        await Enrich();
    }

    /// <summary>
    /// Camera scan: clears both messages, reports an empty or cancelled scan as an error and
    /// resolves anything else; finally resets _busy even on the early return.
    /// </summary>
    private async Task Scan()
    {
        _busy = true; _error = _ok = null;
        try
        {
            var code = await Qr.ScanAsync();
            if (string.IsNullOrWhiteSpace(code)) { _error = "لم يتم المسح"; return; }
            await IdentifyCode(code);
        }
        catch (Exception ex) { _error = Friendly(ex); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Manual entry resolves the committed text with surrounding whitespace removed.
    /// </summary>
    private async Task Identify()
    {
        _busy = true; _error = _ok = null;
        try {
            await IdentifyCode(_code.Trim());
        }
        catch (Exception ex) { _error = Friendly(ex); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Resolves a code on the server and applies the result by kind, compared case-insensitively;
    /// exceptions are not caught here but by the callers Scan, Identify and LoadPickedClass.
    /// </summary>
    private async Task IdentifyCode(string code)
    {
        _student = null;
        // The saved class id, when there is one, is sent with the code for the server to use.
        var cid = ClassCtx.HasClass ? ClassCtx.ClassId : null;
        var r = await Api.ResolveAttendanceQrAsync(code, cid);
        // A null result stops here with an error and leaves _class and the selection as they were.
        if (r is null) { _error = "رمز غير معروف أو لا يخص قسمك / مدرستك"; return; }

        // A Class kind without a ClassRoomId falls through to the final unknown-code branch.
        if (string.Equals(r.Kind, "Class", StringComparison.OrdinalIgnoreCase) && r.ClassRoomId is { } id)
        {
            _class = MergePhotos(r);
            // Saves the resolved class, using a generic name when the server sends none, and keeps
            // the dropdown in step.
            ClassCtx.Select(id, r.ClassName ?? "قسم");
            _pickClass = id.ToString();
            _selected = new();
            await Enrich();
            _ok = $"تم التعرف على القسم: {r.ClassName} — حدّد الكل أو اختر تلاميذ";
        }
        else if (string.Equals(r.Kind, "Student", StringComparison.OrdinalIgnoreCase) && r.StudentId is { } sid)
        {
            // Name is split at spaces, first word as first name and the rest joined as last name:
            // Amina Ben Ali gives Amina and Ben Ali, and a null name gives the generic label and
            // an empty last name.
            var parts = r.StudentName?.Split(' ');
            _student = new StudentDto(sid, parts?.FirstOrDefault() ?? "تلميذ",
                string.Join(" ", (r.StudentName ?? "").Split(' ').Skip(1)), default, 0, r.Code, r.ClassRoomId, r.ClassName, null);
            // When the student has a class it is loaded too; LoadPickedClass calls IdentifyCode,
            // which nulls _student, so the scanned student is kept and restored afterwards.
            if (r.ClassRoomId is { } rc)
            {
                var scanned = _student;
                _pickClass = rc.ToString();
                await LoadPickedClass();
                _student = scanned;
            }
            // Selection is reset to this student alone after the class load cleared it, so the
            // bulk buttons act on the scanned student.
            _selected = new() { sid };
            // Message is set after the class load so it replaces any message that load produced.
            _ok = $"تم التعرف على {r.StudentName}";
            await EnrichOne(sid);
        }
        else if (string.Equals(r.Kind, "Staff", StringComparison.OrdinalIgnoreCase))
        {
            // Staff codes only show a message; nothing else changes apart from _student having
            // been cleared.
            _ok = $"تم التعرف على المعلم: {r.StaffName}";
        }
        else _error = "رمز غير معروف";
    }

    /// <summary>
    /// Fills blank roster photo URLs from the matching entry in _students, replacing rows in the
    /// server's list in place and returning the same result object.
    /// </summary>
    private QrResolveResult MergePhotos(QrResolveResult r)
    {
        if (r.Roster is null) return r;
        for (var i = 0; i < r.Roster.Count; i++)
        {
            var row = r.Roster[i];
            // A row keeps its own non-blank URL; a student missing from _students or without a
            // photo leaves the row blank.
            if (string.IsNullOrWhiteSpace(row.PhotoUrl) &&
                _students.FirstOrDefault(x => x.Id == row.StudentId)?.PhotoUrl is { } p)
                r.Roster[i] = row with { PhotoUrl = p };
        }
        return r;
    }

    /// <summary>
    /// Seeds the guardian cache from roster rows that already carry a name, then calls EnrichOne
    /// for each row; seeded ids are skipped by its key check.
    /// </summary>
    private async Task Enrich()
    {
        foreach (var r in _class?.Roster ?? [])
        {
            if (!string.IsNullOrWhiteSpace(r.GuardianName)) _guardians[r.StudentId] = r.GuardianName;
            await EnrichOne(r.StudentId);
        }
    }

    /// <summary>
    /// Looks up the first guardian for one student unless the id is already cached; a missing
    /// guardian or any failure is cached as an empty string so it is not retried.
    /// </summary>
    private async Task EnrichOne(Guid id)
    {
        if (_guardians.ContainsKey(id)) return;
        try
        {
            var g = (await Api.GetGuardiansAsync(id))?.FirstOrDefault();
            // Names are joined and trimmed, so a guardian with only a first name yields that name
            // without a trailing space.
            _guardians[id] = g is null ? "" : $"{g.FirstName} {g.LastName}".Trim();
        }
        catch { _guardians[id] = ""; }
    }

    /// <summary>
    /// With every roster student selected it clears the selection, otherwise it selects the whole
    /// roster: a roster of 5 with 2 selected becomes all 5. No class or roster does nothing.
    /// </summary>
    private void ToggleSelectAll()
    {
        if (_class?.Roster is null) return;
        if (_selected.Count == _class.Roster.Count) _selected = new();
        else _selected = _class.Roster.Select(x => x.StudentId).ToHashSet();
    }

    /// <summary>
    /// Toggles one chip and focuses that student in the single-student card with an empty code,
    /// then makes sure a guardian lookup has been done.
    /// </summary>
    private async Task ToggleOne(QrResolveRosterStudentDto r)
    {
        if (_selected.Contains(r.StudentId)) _selected.Remove(r.StudentId);
        else _selected.Add(r.StudentId);
        _student = new StudentDto(r.StudentId, r.FirstName, r.LastName, default, 0, "", _class?.ClassRoomId, _class?.ClassName, r.PhotoUrl);
        await EnrichOne(r.StudentId);
    }

    /// <summary>
    /// Chooses what a chip shows: null for broken, blank or /avatars/ photos so the initial
    /// appears, the cached data URL once loaded, else the server photo URL while a background load
    /// runs.
    /// </summary>
    private string? PhotoOf(QrResolveRosterStudentDto r)
    {
        if (_brokenPhoto.Contains(r.StudentId)) return null;
        if (_photoCache.TryGetValue(r.StudentId, out var cached)) return cached;
        if (string.IsNullOrWhiteSpace(r.PhotoUrl) || r.PhotoUrl.Contains("/avatars/", StringComparison.OrdinalIgnoreCase))
            return null;

        // The task is discarded; LoadPhotoAsync catches its own exceptions and re-renders when the
        // data URL arrives.
        _ = LoadPhotoAsync(r.StudentId);
        return Api.MediaUrl($"/api/v1/students/{r.StudentId}/photo");
    }

    /// <summary>
    /// Fetches the photo as a data URL once per student: an empty answer or an exception marks it
    /// broken, while a value is cached and a re-render requested.
    /// </summary>
    private async Task LoadPhotoAsync(Guid id)
    {
        if (_photoCache.ContainsKey(id) || _brokenPhoto.Contains(id)) return;
        try
        {
            var url = await Api.GetStudentPhotoDataUrlAsync(id);
            if (string.IsNullOrWhiteSpace(url))
            {
                _brokenPhoto.Add(id);
                return;
            }
            _photoCache[id] = url;
            // InvokeAsync runs StateHasChanged on the component's dispatcher, since this
            // continuation is not part of an event handler that would re-render on its own.
            await InvokeAsync(StateHasChanged);
        }
        catch { _brokenPhoto.Add(id); }
    }

    /// <summary>
    /// Called from the img onerror; the event callback re-renders, so the chip switches to the
    /// initial.
    /// </summary>
    private void HidePhoto(Guid id)
    {
        _brokenPhoto.Add(id);
    }

    /// <summary>
    /// Does nothing when no student is focused.
    /// </summary>
    private void OpenFile()
    {
        if (_student is not null) Nav.NavigateTo($"/students/{_student.Id}");
    }

    /// <summary>
    /// Maps server status names to chip classes with exact, case-sensitive matches; None, null or
    /// any other value gets no class.
    /// </summary>
    private static string StatusCss(string? st) => st switch
    {
        "Present" => "ok",
        "Late" => "late",
        "Absent" => "bad",
        _ => ""
    };

    /// <summary>
    /// Label for each status; anything unmatched, including None from the local roster, shows the
    /// not-recorded label.
    /// </summary>
    private static string StatusAr(string? st) => st switch
    {
        "Present" => "حاضر",
        "Late" => "متأخر",
        "Absent" => "غائب",
        _ => "لم يُسجَّل"
    };

    /// <summary>
    /// Turns an exception into the page message: unauthorized by status code, or 401 or
    /// Unauthorized in the text, gives the session-expired message, a message starting with
    /// net_http gives the connection message, and anything else is shown as is.
    /// </summary>
    private static string Friendly(Exception ex)
    {
        if (ex is System.Net.Http.HttpRequestException h && h.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            return "انتهت الجلسة — سجّل الدخول مجدداً";
        var m = ex.Message ?? "";
        if (m.Contains("401") || m.Contains("Unauthorized", StringComparison.OrdinalIgnoreCase))
            return "انتهت الجلسة — سجّل الدخول مجدداً";
        if (m.StartsWith("net_http", StringComparison.OrdinalIgnoreCase))
            return "تعذّر الاتصال بالسيرفر — تحقق من عنوان السيرفر والواي فاي";
        return m;
    }

    /// <summary>
    /// Applies one action to every selected student by focusing each in turn and calling Act; Act
    /// clears _error on each call, so the first failure is remembered and restored at the end:
    /// selecting A, B and C where B fails leaves B's error and C's success message.
    /// </summary>
    private async Task Bulk(string kind)
    {
        string? failed = null;
        // Iterates over a copy of the selection.
        foreach (var id in _selected.ToList())
        {
            // Names come from the roster row, or empty strings when the id is not in the roster;
            // _student is left on the last selected student.
            _student = new StudentDto(id,
                _class?.Roster?.FirstOrDefault(x => x.StudentId == id)?.FirstName ?? "",
                _class?.Roster?.FirstOrDefault(x => x.StudentId == id)?.LastName ?? "",
                default, 0, "", _class?.ClassRoomId, _class?.ClassName);
            await Act(kind);
            failed ??= _error;
        }
        _error = failed;
    }

    /// <summary>
    /// Records one action for _student according to kind; any exception other than the offline case
    /// below becomes the error message, and only in, late and absent update the chip status.
    /// </summary>
    private async Task Act(string kind)
    {
        if (_student is null) return;
        _busy = true; _error = null;
        var name = $"{_student.FirstName} {_student.LastName}".Trim();
        try
        {
            switch (kind)
            {
                case "in":
                    // Only check-in has an offline path: a network error queues it with method Qr,
                    // and the page still reports present and updates the chip.
                    try { await Api.CheckInAsync(_student.Id, method: "Qr"); }
                    catch (System.Net.Http.HttpRequestException) { OfflineQ.Enqueue(_student.Id, "Qr"); }
                    _ok = name + " — حاضر";
                    TouchRoster(_student.Id, "Present");
                    break;
                case "late":
                    // Late uses the same check-in call with the late flag and has no offline path.
                    await Api.CheckInAsync(_student.Id, late: true, method: "Qr");
                    _ok = name + " — متأخر";
                    TouchRoster(_student.Id, "Late");
                    break;
                case "out":
                    // Check-out and the exit day event are two calls; if the event fails, the
                    // check-out has already been sent and the error is shown.
                    await Api.CheckOutAsync(_student.Id);
                    await Api.PostChildDayEventAsync(_student.Id, "Exited", "خرج من القسم", null, "exit");
                    _ok = name + " — خرج من القسم";
                    break;
                case "bath-out":
                    await Api.PostChildDayEventAsync(_student.Id, "Bathroom", "خرج إلى الحمام", null, "bathroom");
                    _ok = name + " — خرج إلى الحمام";
                    break;
                case "meal-in":
                    // Records the lunch meal, then posts the matching day event.
                    await Api.RecordMealAsync(_student.Id, "Lunch", "Qr");
                    await Api.PostChildDayEventAsync(_student.Id, "Meal", "دخل المطعم", null, "meal");
                    _ok = name + " — دخل المطعم";
                    break;
                case "medical":
                    // A medical visit is recorded only as a health day event.
                    await Api.PostChildDayEventAsync(_student.Id, "Note", "طبيب / عيادة", "ملاحظة طبية", "health");
                    _ok = name + " — سُجّلت زيارة طبية";
                    break;
                case "absent":
                    await Api.MarkAbsenceAsync(_student.Id, "غياب");
                    _ok = name + " — غائب";
                    TouchRoster(_student.Id, "Absent");
                    break;
            }
        }
        catch (Exception ex) { _error = Friendly(ex); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Updates one roster row's status locally so the chip shows the result without reloading; an
    /// id not in the roster, or no roster, changes nothing.
    /// </summary>
    private void TouchRoster(Guid id, string status)
    {
        if (_class?.Roster is null) return;
        var i = _class.Roster.FindIndex(x => x.StudentId == id);
        if (i >= 0) _class.Roster[i] = _class.Roster[i] with { Status = status };
    }
        /// <summary>
        /// Services are injected by the framework before OnInitializedAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Nav { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private SelectedClassContext ClassCtx { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private OfflineAttendanceQueue OfflineQ { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IQrScannerService Qr { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ApiClient.MinevoApiClient Api { get; set; } = default!;
    }
}
#pragma warning restore 1591
