// Part of the stand-in for the phone (not a real device): the handlers that a platform gives MAUI's
// window and pages. They draw nothing (their platform view is a plain object); they only do what
// the app's code waits for: a window shows its page, a navigation page finishes its pushes and pops,
// a flyout page shows its menu and detail. Views inside pages get no handler: the host reads them
// directly.
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace SelbeZo.Host;

internal static class StubHandlers
{
    public static void Register(IMauiHandlersCollection handlers)
    {
        handlers.AddHandler<Window, StubWindowHandler>();
        handlers.AddHandler<Page, StubPageHandler>();
        handlers.AddHandler<NavigationPage, StubNavigationPageHandler>();
        handlers.AddHandler<FlyoutPage, StubFlyoutPageHandler>();
    }

    internal static void Realize(IElement? element, IMauiContext? context)
    {
        if (element == null || context == null)
            return;
        if (element.Handler == null || element.Handler.MauiContext != context)
            element.ToHandler(context);
    }
}

internal sealed class StubWindowHandler : ElementHandler<IWindow, object>
{
    public static readonly PropertyMapper<IWindow, StubWindowHandler> Mapper = new()
    {
        [nameof(IWindow.Content)] = (handler, window) =>
        {
            if (window is Window w && w.Page != null)
                StubHandlers.Realize(w.Page, handler.MauiContext);
        },
    };

    public StubWindowHandler() : base(Mapper) { }

    protected override object CreatePlatformElement() => new object();
}

internal sealed class StubPageHandler : ViewHandler<IView, object>
{
    public static readonly PropertyMapper<IView, StubPageHandler> Mapper = new();

    public StubPageHandler() : base(Mapper) { }

    protected override object CreatePlatformView() => new object();
}

internal sealed class StubNavigationPageHandler : ViewHandler<IStackNavigationView, object>
{
    public static readonly PropertyMapper<IStackNavigationView, StubNavigationPageHandler> Mapper = new();

    public static readonly CommandMapper<IStackNavigationView, StubNavigationPageHandler> Commands = new()
    {
        [nameof(IStackNavigation.RequestNavigation)] = RequestNavigation,
    };

    public StubNavigationPageHandler() : base(Mapper, Commands) { }

    protected override object CreatePlatformView() => new object();

    static void RequestNavigation(StubNavigationPageHandler handler, IStackNavigationView view, object? args)
    {
        if (args is not NavigationRequest request)
            return;
        foreach (var page in request.NavigationStack)
            StubHandlers.Realize(page, handler.MauiContext);
        // A platform finishes after its animation, on a later turn of the UI loop.
        var stack = request.NavigationStack;
        var dispatcher = handler.MauiContext?.Services.GetService(typeof(IDispatcher)) as IDispatcher;
        if (dispatcher == null || !dispatcher.Dispatch(() => view.NavigationFinished(stack)))
            view.NavigationFinished(stack);
    }
}

internal sealed class StubFlyoutPageHandler : ViewHandler<IFlyoutView, object>
{
    public static readonly PropertyMapper<IFlyoutView, StubFlyoutPageHandler> Mapper = new()
    {
        [nameof(IFlyoutView.Flyout)] = (handler, view) => StubHandlers.Realize(view.Flyout, handler.MauiContext),
        [nameof(IFlyoutView.Detail)] = (handler, view) => StubHandlers.Realize(view.Detail, handler.MauiContext),
    };

    public StubFlyoutPageHandler() : base(Mapper) { }

    protected override object CreatePlatformView() => new object();
}
