/*
 * Edits the continuous-monitoring settings and the list of monitoring items. Load copies the
 * server settings, or a built-in default set, into individual decimal fields that the form inputs
 * bind to, and also fetches the items. SaveSettings sends those fields back as one DTO. Items are
 * edited in a modal that OpenItem fills. SaveItem and DeleteItem call the API and then re-fetch
 * the whole item list, so the list on screen always reflects the server after a successful change.
 */
using System.Globalization;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/monitoring/settings")]
public class MonitoringSettings : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ITokenStore Tokens { get; set; } = null!;
    [Inject] private MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// True during Load. The settings form is replaced by a placeholder while it is set, but the
    /// items card still renders with whatever list is held.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Controls whether the item modal is rendered. It is set by OpenItem and cleared by Cancel and
    /// by a successful save or delete.
    /// </summary>
    private bool _itemOpen;
    /// <summary>
    /// Initial values match the fallback DTO used in Load, so the form looks the same whether or
    /// not the server returned settings.
    /// </summary>
    private decimal _baseMark = 10m, _maxMark = 20m, _coef = 0.25m;
    /// <summary>
    /// One ceiling per range of negative counts, as labelled in the form. They are sent in this
    /// order after the three formula values.
    /// </summary>
    private decimal _ceilingNeg0To3 = 20m, _ceilingNeg4To7 = 18m, _ceilingNeg8To11 = 16m, _ceilingNeg12Plus = 14m;
    private List<MonitoringItemDto> _items = new();
    /// <summary>
    /// Null while adding a new item and set while editing. It decides the modal title, whether the
    /// delete button appears, and what SaveItem sends as the id.
    /// </summary>
    private Guid? _editItemId;
    private string _itemTitle = "", _itemPos = "", _itemNeg = "";
    private string? _error, _msg;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Invariant culture makes the decimal inputs format and parse with a dot separator
        // whatever the device locale, so "0.25" is read as 0.25.
        var inv = CultureInfo.InvariantCulture;

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-page");

        b.OpenElement(2, "button");
        b.AddAttribute(3, "type", "button");
        b.AddAttribute(4, "class", "minevo-btn ghost sm");
        b.AddAttribute(5, "style", "margin-bottom:12px");
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/monitoring")));
        b.AddMarkupContent(7, "← المراقبة");
        b.CloseElement();
        b.AddMarkupContent(8, "\r\n    ");
        b.AddMarkupContent(9, "<h1 class=\"minevo-hello\">إعدادات المراقبة</h1>");

        if (_loading)
        {
            b.AddMarkupContent(10, "<div class=\"minevo-empty\">...</div>");
        }
        else if (_settings is not null)
        {
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "minevo-card");
            b.AddMarkupContent(13, "<h2>صيغة الحساب</h2>\r\n            ");

            b.OpenElement(14, "div");
            b.AddAttribute(15, "class", "minevo-field");
            b.AddMarkupContent(16, "<label>العلامة الأساسية</label>");
            b.OpenElement(17, "input");
            b.AddAttribute(18, "type", "number");
            b.AddAttribute(19, "step", "0.5");
            b.AddAttribute(20, "value", BindConverter.FormatValue(_baseMark, inv));
            // The binder writes the parsed value straight into the field on change. Nothing
            // reaches the server until the save button is pressed.
            b.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, v => _baseMark = v, _baseMark, inv));
            // Tells the renderer that this handler updates the value attribute, so the input and
            // the field stay in sync when the component re-renders.
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(22, "\r\n            ");

            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "minevo-field");
            b.AddMarkupContent(25, "<label>السقف الأعلى</label>");
            b.OpenElement(26, "input");
            b.AddAttribute(27, "type", "number");
            b.AddAttribute(28, "step", "0.5");
            b.AddAttribute(29, "value", BindConverter.FormatValue(_maxMark, inv));
            b.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, v => _maxMark = v, _maxMark, inv));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(31, "\r\n            ");

            b.OpenElement(32, "div");
            b.AddAttribute(33, "class", "minevo-field");
            b.AddMarkupContent(34, "<label>معامل النقطة (+)</label>");
            b.OpenElement(35, "input");
            b.AddAttribute(36, "type", "number");
            // A finer step than the mark fields, because the coefficient defaults to a fraction
            // (0.25).
            b.AddAttribute(37, "step", "0.05");
            b.AddAttribute(38, "value", BindConverter.FormatValue(_coef, inv));
            b.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, v => _coef = v, _coef, inv));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(40, "\r\n            ");

            b.OpenElement(41, "div");
            b.AddAttribute(42, "class", "minevo-field");
            b.AddMarkupContent(43, "<label>سقف (0–3 سلبي)</label>");
            b.OpenElement(44, "input");
            b.AddAttribute(45, "type", "number");
            b.AddAttribute(46, "step", "0.5");
            b.AddAttribute(47, "value", BindConverter.FormatValue(_ceilingNeg0To3, inv));
            b.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, v => _ceilingNeg0To3 = v, _ceilingNeg0To3, inv));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(49, "\r\n            ");

            b.OpenElement(50, "div");
            b.AddAttribute(51, "class", "minevo-field");
            b.AddMarkupContent(52, "<label>سقف (4–7)</label>");
            b.OpenElement(53, "input");
            b.AddAttribute(54, "type", "number");
            b.AddAttribute(55, "step", "0.5");
            b.AddAttribute(56, "value", BindConverter.FormatValue(_ceilingNeg4To7, inv));
            b.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, v => _ceilingNeg4To7 = v, _ceilingNeg4To7, inv));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(58, "\r\n            ");

            b.OpenElement(59, "div");
            b.AddAttribute(60, "class", "minevo-field");
            b.AddMarkupContent(61, "<label>سقف (8–11)</label>");
            b.OpenElement(62, "input");
            b.AddAttribute(63, "type", "number");
            b.AddAttribute(64, "step", "0.5");
            b.AddAttribute(65, "value", BindConverter.FormatValue(_ceilingNeg8To11, inv));
            b.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, v => _ceilingNeg8To11 = v, _ceilingNeg8To11, inv));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(67, "\r\n            ");

            b.OpenElement(68, "div");
            b.AddAttribute(69, "class", "minevo-field");
            b.AddMarkupContent(70, "<label>سقف (12+)</label>");
            b.OpenElement(71, "input");
            b.AddAttribute(72, "type", "number");
            b.AddAttribute(73, "step", "0.5");
            b.AddAttribute(74, "value", BindConverter.FormatValue(_ceilingNeg12Plus, inv));
            b.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, v => _ceilingNeg12Plus = v, _ceilingNeg12Plus, inv));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(76, "\r\n            ");

            b.OpenElement(77, "button");
            b.AddAttribute(78, "type", "button");
            b.AddAttribute(79, "class", "minevo-btn");
            b.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            b.AddMarkupContent(81, "حفظ الإعدادات");
            b.CloseElement();
            b.CloseElement();
        }

        b.OpenElement(82, "div");
        b.AddAttribute(83, "class", "minevo-card");
        b.OpenElement(84, "div");
        b.AddAttribute(85, "style", "display:flex;justify-content:space-between;align-items:center;margin-bottom:10px");
        b.AddMarkupContent(86, "<h2 style=\"margin:0\">بنود المراقبة</h2>\r\n            ");
        b.OpenElement(87, "button");
        b.AddAttribute(88, "type", "button");
        b.AddAttribute(89, "class", "minevo-btn sm");
        b.AddAttribute(90, "style", "width:auto");
        b.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenItem(null)));
        b.AddMarkupContent(92, "+ بند");
        b.CloseElement();
        b.CloseElement();

        // Each row's edit button captures its own item, so OpenItem receives the item that was
        // clicked.
        foreach (var it in _items)
        {
            b.OpenElement(93, "div");
            b.AddAttribute(94, "class", "mon-card");
            b.AddAttribute(95, "style", "display:flex;justify-content:space-between;align-items:center;gap:8px");
            b.OpenElement(96, "div");
            b.OpenElement(97, "strong");
            b.AddContent(98, it.TitleAr);
            b.CloseElement();
            b.AddMarkupContent(99, "\r\n                    ");
            b.OpenElement(100, "div");
            b.AddAttribute(101, "class", "hint");
            b.OpenElement(102, "span");
            b.AddAttribute(103, "class", "p");
            b.AddContent(104, "+ ");
            b.AddContent(105, it.PositiveLabelAr);
            b.CloseElement();
            b.AddMarkupContent(106, " · ");
            b.OpenElement(107, "span");
            b.AddAttribute(108, "class", "n");
            b.AddMarkupContent(109, "− ");
            b.AddContent(110, it.NegativeLabelAr);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(111, "\r\n                ");
            b.OpenElement(112, "button");
            b.AddAttribute(113, "type", "button");
            b.AddAttribute(114, "class", "minevo-btn ghost sm");
            b.AddAttribute(115, "style", "width:auto");
            b.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenItem(it)));
            b.AddMarkupContent(117, "تعديل");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        // Success and error banners are independent, so both can appear at once when an error
        // follows an earlier success.
        if (!string.IsNullOrEmpty(_msg))
        {
            b.OpenElement(118, "div");
            b.AddAttribute(119, "class", "minevo-ok");
            b.AddContent(120, _msg);
            b.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(121, "div");
            b.AddAttribute(122, "class", "minevo-err");
            b.AddContent(123, _error);
            b.CloseElement();
        }
        b.CloseElement();

        // The modal is emitted after the page div closes, as a sibling of it, and only while
        // _itemOpen is true.
        if (_itemOpen)
        {
            b.OpenElement(124, "div");
            b.AddAttribute(125, "class", "minevo-modal open");
            b.OpenElement(126, "div");
            b.AddAttribute(127, "class", "minevo-modal-body");
            b.OpenElement(128, "h2");
            b.AddAttribute(129, "style", "margin:0 0 10px");
            b.AddContent(130, _editItemId is null ? "إضافة بند" : "تعديل بند");
            b.CloseElement();
            b.AddMarkupContent(131, "\r\n            ");

            b.OpenElement(132, "div");
            b.AddAttribute(133, "class", "minevo-field");
            b.AddMarkupContent(134, "<label>عنوان البند</label>");
            b.OpenElement(135, "input");
            b.AddAttribute(136, "value", BindConverter.FormatValue(_itemTitle, culture: null));
            // Free-text inputs use culture null because strings need no number formatting.
            b.AddAttribute(137, "onchange", EventCallback.Factory.CreateBinder(this, v => _itemTitle = v!, _itemTitle, culture: null));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(138, "\r\n            ");

            b.OpenElement(139, "div");
            b.AddAttribute(140, "class", "minevo-field");
            b.AddMarkupContent(141, "<label>تسمية الإيجابي</label>");
            b.OpenElement(142, "input");
            b.AddAttribute(143, "value", BindConverter.FormatValue(_itemPos, culture: null));
            b.AddAttribute(144, "onchange", EventCallback.Factory.CreateBinder(this, v => _itemPos = v!, _itemPos, culture: null));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(145, "\r\n            ");

            b.OpenElement(146, "div");
            b.AddAttribute(147, "class", "minevo-field");
            b.AddMarkupContent(148, "<label>تسمية السلبي</label>");
            b.OpenElement(149, "input");
            b.AddAttribute(150, "value", BindConverter.FormatValue(_itemNeg, culture: null));
            b.AddAttribute(151, "onchange", EventCallback.Factory.CreateBinder(this, v => _itemNeg = v!, _itemNeg, culture: null));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(152, "\r\n            ");

            b.OpenElement(153, "button");
            b.AddAttribute(154, "type", "button");
            b.AddAttribute(155, "class", "minevo-btn");
            b.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveItem));
            b.AddMarkupContent(157, "حفظ");
            b.CloseElement();

            // Delete is offered only for an existing item. A new item has no id to delete.
            if (_editItemId.HasValue)
            {
                b.OpenElement(158, "button");
                b.AddAttribute(159, "type", "button");
                b.AddAttribute(160, "class", "minevo-btn warn");
                b.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteItem));
                b.AddMarkupContent(162, "حذف");
                b.CloseElement();
            }

            b.OpenElement(163, "button");
            b.AddAttribute(164, "type", "button");
            b.AddAttribute(165, "class", "minevo-btn ghost");
            // Cancel only hides the modal. The typed values remain in the fields until the next
            // OpenItem overwrites them.
            b.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _itemOpen = false));
            b.AddMarkupContent(167, "إلغاء");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a token the page leaves for login and never calls Load.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login"); return;
        }
        await Load();
    }

    private async Task Load()
    {
        _loading = true;
        try
        {
            var s = await Api.GetMonitoringSettingsAsync();
            // If the server returns no settings, default values are used: base 10, max 20,
            // coefficient 0.25, and ceilings 20, 18, 16 and 14. Saving then creates them on the
            // server with whatever the form holds.
            _settings = s ?? new(10, 20, 0.25m, 20, 18, 16, 14);
            _baseMark = _settings.BaseMark;
            _maxMark = _settings.MaxMark;
            _coef = _settings.PointCoefficient;
            _ceilingNeg0To3 = _settings.CeilingNeg0To3;
            _ceilingNeg4To7 = _settings.CeilingNeg4To7;
            _ceilingNeg8To11 = _settings.CeilingNeg8To11;
            _ceilingNeg12Plus = _settings.CeilingNeg12Plus;
            // Fetched after the settings. If this call fails, the settings form still shows while
            // the item list keeps its previous contents.
            _items = await Api.GetMonitoringItemsAsync();
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private async Task SaveSettings()
    {
        try
        {
            // Arguments follow the DTO's positional order, the same order as the fallback in Load.
            // Reordering them would store values in the wrong settings.
            await Api.SaveMonitoringSettingsAsync(new ContinuousMonitoringSettingsDto(_baseMark, _maxMark, _coef, _ceilingNeg0To3, _ceilingNeg4To7, _ceilingNeg8To11, _ceilingNeg12Plus));
            _msg = "تم حفظ الإعدادات";
            _error = null;
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    private ContinuousMonitoringSettingsDto? _settings;

    /// <summary>
    /// Passing null prepares a blank add form. Passing an item copies its id and labels so that the
    /// modal edits that item, with missing labels shown as empty text.
    /// </summary>
    private void OpenItem(MonitoringItemDto? it)
    {
        _editItemId = it?.Id;
        _itemTitle = it?.TitleAr ?? "";
        _itemPos = it?.PositiveLabelAr ?? "";
        _itemNeg = it?.NegativeLabelAr ?? "";
        _itemOpen = true;
    }

    private async Task SaveItem()
    {
        try
        {
            // Sends trimmed text with the current edit id, which is null for a new item. If the
            // call throws, the modal stays open with the input kept and the error shown.
            await Api.SaveMonitoringItemAsync(_editItemId, _itemTitle.Trim(), _itemPos.Trim(), _itemNeg.Trim());
            _itemOpen = false;
            _msg = "تم حفظ البند";
            // Re-fetches the whole list instead of patching it locally, so server-side changes
            // such as a newly assigned id show up.
            _items = await Api.GetMonitoringItemsAsync();
            _error = null;
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    private async Task DeleteItem()
    {
        // Unwraps the nullable id. If no item is being edited there is nothing to delete, so the
        // method returns without calling the API.
        if (_editItemId is not { } id) return;
        try
        {
            await Api.DeleteMonitoringItemAsync(id);
            _itemOpen = false;
            _items = await Api.GetMonitoringItemsAsync();
            _msg = "تم الحذف";
            _error = null;
        }
        catch (Exception ex) { _error = ex.Message; }
    }
}
