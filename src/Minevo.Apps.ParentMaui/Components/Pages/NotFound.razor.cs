using Microsoft.AspNetCore.Components.Routing;
namespace Minevo.Apps.ParentMaui.Components.Pages { public partial class NotFound { } }
