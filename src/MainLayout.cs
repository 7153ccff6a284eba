/*
 * Wraps every routed page in a nav bar and a container. A red badge on the first link shows the
 * shared event counter while it is above zero. The layout subscribes to the counter's change event
 * when initialised and unsubscribes on disposal, and each change queues a fresh render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TicketingFront.Services;

namespace TicketingFront;

public class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private ISingletonService SingletonService { get; set; }

    protected override void OnInitialized()
    {
        SingletonService.NumberChanged += OnNumberChanged;
    }

    // The counter is raised from hub callbacks, outside the renderer's context.
    private void OnNumberChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Without this the singleton keeps a reference to the disposed layout and keeps calling
        // it.
        SingletonService.NumberChanged -= OnNumberChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "nav bg-light mb-3");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "nav-link");
        builder.AddAttribute(4, "href", "currenttickets");
        builder.AddContent(5, "تیکت های در دست پاسخ");
        // A count of zero drops the badge, so a reset hides it.
        if (SingletonService.Number > 0)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "badge bg-danger ms-2");
            builder.AddContent(8, SingletonService.Number);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(9, "<a class=\"nav-link\" href=\"closedtickets\">تیکت های بسته شده</a>");
        builder.CloseElement();
        builder.OpenElement(10, "main");
        builder.AddAttribute(11, "class", "container");
        builder.AddContent(12, Body);
        builder.CloseElement();
    }
}
