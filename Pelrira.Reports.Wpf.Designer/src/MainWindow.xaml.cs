/*
 * Main designer window for editing a report document. Its fields hold the live document, the
 * selection, the clipboard, the undo history, zoom state and pointer-gesture state. The
 * constructor reads the trial save status and hooks the property inspector's edit events. It binds
 * New, Open, Save, Undo and Redo to handlers, and routes resizing, splitter drags and DPI changes
 * into zoom recalculation. At startup it ties chrome backgrounds to theme brushes, adds the
 * arrange buttons and restyles every tagged button as a vector icon, with text shown when the user
 * setting asks for it.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Pelrira.PropertyInspector.Wpf;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Core;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : Window
{
    private ReportObject? selected;
    /// <summary>
    /// Object shown in the property inspector; the constructor sets it to the document before any
    /// UI is built, which keeps this non-nullable field assigned.
    /// </summary>
    private object propertyTarget;
    private string? path;
    private DesignerZoomMode zoomMode;
    private bool updatingZoomSelector;
    private bool fitZoomRecalculationQueued;
    private DesignerObjectTool? activeTool;
    private Point dragStart;
    private double originalX;
    private double originalY;
    private bool dragging;
    private bool dirty;
    private readonly DesignerSaveService saveService;
    private bool saving;
    /// <summary>
    /// Null when the save service reports no limit; otherwise it is the count read from ReadStatus
    /// at construction.
    /// </summary>
    private int? trialSavesRemaining;
    private bool updatingUi;
    private string? inspectorEditFingerprint;
    private bool inspectorHistoryPrecaptured;
    private bool suppressInspectorHistoryCapture;
    private const string DesignerClipboardFormat = "Pelrira.Reports.ReportObjects.Json.v1";
    private Rectangle? rubberBand;
    private Shape? creationGuide;
    private Point creationCurrent;
    private Point creationScreenStart;
    private bool creationPointerMoved;
    private bool rubberSelecting;
    private Point panStart;
    private double panHorizontal;
    private double panVertical;
    private bool panning;
    private Dictionary<string, (int, int, float)>? renderedObjectPlacement;
    private double canvasPixelsPerDip;
    private double renderedCanvasRasterDpi;
    private bool canvasRasterRefreshQueued;
    private HashSet<string>? canvasRastersInUse;
    private bool rotationTool;
    private bool rotating;
    private double rotationStartAngle;
    private double rotationStartValue;
    private ReportDocument? pointerGestureSnapshot;
    private bool pointerGestureDirtyStart;
    private bool pointerGestureChanged;
    private ResizeTag? activeResize;
    private int pasteCount;
    /// <summary>
    /// Field initializers run before the constructor body, so the constructor can point
    /// propertyTarget at this fresh document.
    /// </summary>
    private ReportDocument document = CreateNewDocument();
    private readonly List<ReportObject> selection = new();
    private readonly List<FrameworkElement> repeatGuideVisuals = new();
    private readonly Dictionary<FrameworkElement, double> repeatGuideBaseOpacities = new();
    /// <summary>
    /// Built with a capacity argument of 100 and a delegate that calls Clone on each document
    /// handed to the history.
    /// </summary>
    private readonly DesignerHistory<ReportDocument> history = new(100, item => item.Clone());
    private double zoom = 1;
    /// <summary>
    /// Keys are compared ordinally, so IDs that differ only in case stay separate entries.
    /// </summary>
    private readonly Dictionary<string, (double X, double Y)> dragOrigins = new(StringComparer.Ordinal);
    private readonly List<ReportObject> clipboard = new();
    /// <summary>
    /// Loaded once when the window is created; ShowToolbarText from here decides whether arrange
    /// buttons show text, and OnToolbarDisplayMode writes it back.
    /// </summary>
    private readonly DesignerUserSettings settings = DesignerUserSettings.Load();
    private readonly Dictionary<string, BitmapSource> renderedObjectCache = new(StringComparer.Ordinal);
    private string[] pointerGestureSelectionIds = Array.Empty<string>();

    /// <summary>
    /// Turns a save exception into a two-part user message. DirectoryNotFoundException and
    /// PathTooLongException come before the IOException arm because a base-type arm placed earlier
    /// would match them first. An access-denied error keeps its own text only when it is exactly
    /// the trial-limit message. For example, DirectoryNotFoundException yields the headline, a
    /// newline, then "The folder could not be found."
    /// </summary>
    internal static string SaveFailureMessage(Exception error)
    {
        var detail = error switch
        {
            UnauthorizedAccessException => error.Message == "The trial save limit has been reached." ? error.Message : "Access to the file was denied.",
            DirectoryNotFoundException => "The folder could not be found.",
            PathTooLongException => "The file path is too long.",
            IOException => "The file could not be written. It may be in use by another program.",
            null => string.Empty,
            _ => error.Message
        };
        // An empty detail, which comes only from a null error, returns the headline alone with no
        // trailing newline.
        return "The report could not be saved." + (detail.Length > 0 ? Environment.NewLine + detail : string.Empty);
    }

    /// <summary>
    /// Parameterless entry point that forwards to the injectable constructor with the default save
    /// service.
    /// </summary>
    public MainWindow() : this(DefaultSaveService)
    {
    }

    internal MainWindow(DesignerSaveService saveService)
    {
        this.saveService = saveService;
        propertyTarget = document;
        InitializeComponent();
        // The trial status is read only here; later saves are expected to keep trialSavesRemaining
        // up to date.
        var trialStatus = saveService.ReadStatus();
        trialSavesRemaining = trialStatus.RemainingSaves;
        // The warning waits for Loaded so the message box has a shown owner window. When both
        // texts exist, the trial message wins over the product diagnostic.
        if (trialStatus.Message is not null || Pelrira.Reports.Maui.Engine.Licensing.ReportsProductInfo.Diagnostic is not null)
            Loaded += (_, _) => System.Windows.MessageBox.Show(this, trialStatus.Message ?? Pelrira.Reports.Maui.Engine.Licensing.ReportsProductInfo.Diagnostic, Pelrira.Reports.Maui.Engine.Localization.PelriraResources.DesignerTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        AutomationProperties.SetAutomationId(DesignerScroll, Pelrira.Reports.Maui.Engine.Localization.PelriraResources.AutomationDesignerScroll);
        DesignCanvas.Cursor = ThemeArrow;
        ToolsSplitter.Cursor = ThemeSizeWE;
        PropertiesSplitter.Cursor = ThemeSizeWE;
        PropertyInspector.PropertyValueChanging += OnInspectorPropertyValueChanging;
        PropertyInspector.PropertyValueChanged += OnInspectorPropertyValueChanged;
        PropertyInspector.PreviewGotKeyboardFocus += OnInspectorEditFocusStarted;
        PropertyInspector.PreviewLostKeyboardFocus += OnInspectorEditFocusEnded;
        // The first check hides collection-typed properties. String is let through explicitly
        // because it implements IEnumerable and would otherwise be hidden. Properties that pass
        // then go to IsPropertyVisible for the per-object rules.
        PropertyInspector.PropertyFilter = (target, descriptor) =>
            (descriptor.PropertyType == typeof(string) || !typeof(System.Collections.IEnumerable).IsAssignableFrom(descriptor.PropertyType)) &&
            IsPropertyVisible(target, descriptor.Name);
        PropertyInspector.PropertyDescriptorTransform = (_, descriptor) => CreateInspectorDescriptor(descriptor);
        DesignCanvas.AutomationInvokeRequested += OnAutomationCanvasInvokeRequested;
        ConnectThemeResources();
        // Order matters. The legacy buttons must exist before ModernizeArrangeToolbar runs, so
        // they also get icon visuals. Both steps find the panel only if it already holds a button
        // tagged "ToFront"; if it doesn't, both do nothing.
        AddLegacyArrangeCommands();
        ModernizeArrangeToolbar();
        CommandBindings.Add(new CommandBinding(ApplicationCommands.New, async (_, _) => await NewDocumentAsync()));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, async (_, _) => await OpenAsync()));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, async (_, _) => await SaveAsync(false)));
        // CanExecute follows the history, so menu items and shortcuts disable themselves when
        // there is nothing to undo.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (_, _) => Undo(), (_, e) => e.CanExecute = history.CanUndo));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (_, _) => Redo(), (_, e) => e.CanExecute = history.CanRedo));
        // Settings are applied before DPI and rendering so the first render uses the restored
        // layout.
        Loaded += (_, _) =>
        {
            ApplyUserSettings();
            UpdateDpi();
            Render();
        };
        SizeChanged += (_, _) =>
        {
            // A window resize recalculates the fitted zoom immediately. Changes to the scroll
            // viewer and splitters only queue the recalculation.
            UpdateDpi(); RecalculateFittedZoom(false);
        };
        DesignerScroll.SizeChanged += (_, _) =>
        {
            QueueFitZoomRecalculation();
        };
        ToolsSplitter.DragCompleted += (_, _) => QueueFitZoomRecalculation();
        PropertiesSplitter.DragCompleted += (_, _) => QueueFitZoomRecalculation();
        DpiChanged += (_, _) =>
        {
            // Deferred through the dispatcher so the clamp and DPI update run after the current
            // DPI-change event has returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ClampToWorkArea(false);
                UpdateDpi();
                QueueFitZoomRecalculation();
            }));
        };
        PreviewMouseWheel += OnPreviewMouseWheel;
        PreviewKeyDown += OnPreviewKeyDown;
        DesignCanvas.LostMouseCapture += OnCanvasLostMouseCapture;
        // Only a drag or a resize is cancelled when the window loses activation; other gestures
        // are left as they are.
        Deactivated += (_, _) => { if (dragging || activeResize is not null) CancelPointerInteraction(true); };
        Closing += OnClosing;
    }

    /// <summary>
    /// Binds chrome backgrounds through SetResourceReference, so they follow later changes to the
    /// theme brush resources. The method returns without changes unless the content is a DockPanel
    /// with at least four children.
    /// </summary>
    private void ConnectThemeResources()
    {
        if (Content is not DockPanel root || root.Children.Count < 4)
            return;
        MenuBarSurface.SetResourceReference(Border.BackgroundProperty, "PelriraPanelBrush");
        CommandBarSurface.SetResourceReference(Border.BackgroundProperty, "PelriraPageBrush");
        if (FindArrangeCommandsPanel()?.Parent is ScrollViewer { Parent: Border arrangePanel })
            arrangePanel.SetResourceReference(Border.BackgroundProperty, "PelriraPanelBrush");
        // The last child of the root is treated as the body grid; only its borders in columns 0
        // and 4 get the panel brush.
        if (root.Children[^1] is Grid body)
        {
            foreach (var chrome in body.Children.OfType<Border>().Where(border => Grid.GetColumn(border) is 0 or 4))
                chrome.SetResourceReference(Border.BackgroundProperty, "PelriraPanelBrush");
        }
        HorizontalRuler.SetResourceReference(System.Windows.Controls.Panel.BackgroundProperty, "PelriraPanelBrush");
        VerticalRuler.SetResourceReference(System.Windows.Controls.Panel.BackgroundProperty, "PelriraPanelBrush");
    }

    /// <summary>
    /// Appends five buttons whose Tag is the key that ApplyArrangeButtonVisual and
    /// CreateArrangeVectorIcon look up; the localized resource text is only their first content.
    /// </summary>
    private void AddLegacyArrangeCommands()
    {
        if (FindArrangeCommandsPanel() is not { } panel)
            return;
        foreach (var item in new[]
        {
            (Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ArrangeBringToFront, "ToFront"),
            (Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ArrangeSendToBack, "ToBack"),
            (Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ArrangeBringForward, "Forward"),
            (Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ArrangeSendBackward, "Backward"),
            (Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ArrangeResetRotation, "ResetRotation")
        })
        {
            var button = new Button { Content = item.Item1, Tag = item.Item2, ToolTip = item.Item1 };
            button.Click += OnArrange;
            panel.Children.Add(button);
        }
    }

    private void ModernizeArrangeToolbar()
    {
        if (FindArrangeCommandsPanel() is not { } panel)
            return;
        // Only buttons with a string Tag are restyled. The display-mode button is created after
        // this loop, so it is styled separately below.
        foreach (var button in panel.Children.OfType<Button>().Where(button => button.Tag is string))
            ApplyArrangeButtonVisual(button);
        var displayButton = new Button { Tag = "ToolbarDisplayMode", ToolTip = Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ToolbarDisplayModeTooltip, Margin = new Thickness(2), Padding = new Thickness(7, 4, 7, 4) };
        displayButton.Click += OnToolbarDisplayMode;
        panel.Children.Add(new Separator { Margin = new Thickness(8, 2, 8, 2) });
        panel.Children.Add(displayButton);
        ApplyArrangeButtonVisual(displayButton);
    }

    /// <summary>
    /// Flips the text/icon mode, then reapplies visuals to every button in the panel; buttons
    /// without a string tag return early. The setting is saved right away, so the choice survives a
    /// restart.
    /// </summary>
    private void OnToolbarDisplayMode(object sender, RoutedEventArgs e)
    {
        settings.ShowToolbarText = !settings.ShowToolbarText;
        if (FindArrangeCommandsPanel() is { } panel)
            foreach (var button in panel.Children.OfType<Button>())
                ApplyArrangeButtonVisual(button);
        settings.Save();
    }

    /// <summary>
    /// Picks the first Border directly under the root whose ScrollViewer content is a StackPanel
    /// holding a button tagged "ToFront". It returns null when the content is not a DockPanel or no
    /// such panel exists.
    /// </summary>
    private StackPanel? FindArrangeCommandsPanel() =>
        Content is DockPanel root ? root.Children.OfType<Border>().Select(border => (border.Child as ScrollViewer)?.Content as StackPanel).FirstOrDefault(panel => panel is not null && panel.Children.OfType<Button>().Any(button => button.Tag is "ToFront")) : null;

    /// <summary>
    /// Sets the automation ID, tooltip and content of a button from its Tag key. Both tables are
    /// rebuilt on every call.
    /// </summary>
    private void ApplyArrangeButtonVisual(Button button)
    {
        if (button.Tag is not string key)
            return;
        AutomationProperties.SetAutomationId(button, "ArrangeCommand." + key);
        var english = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ToFront"] = "Bring to front",
            ["ToBack"] = "Send to back",
            ["Forward"] = "Bring forward",
            ["Backward"] = "Send backward",
            ["ResetRotation"] = "Reset rotation",
            ["AlignLeft"] = "Align left",
            ["AlignRight"] = "Align right",
            ["AlignTop"] = "Align top",
            ["AlignBottom"] = "Align bottom",
            ["AlignCenter"] = "Align center",
            ["MiddleAlign"] = "Align middle",
            ["DistributeHorizontal"] = "Distribute horizontally",
            ["DistributeVertical"] = "Distribute vertically",
            ["BringToFront"] = "Move to front",
            ["SendToBack"] = "Move to back",
            ["MatchWidth"] = "Match width",
            ["MatchHeight"] = "Match height",
            ["MatchSize"] = "Match size",
            ["ToolbarDisplayMode"] = "Show text"
        };
        var japanese = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ToFront"] = "前面へ移動",
            ["ToBack"] = "背面へ移動",
            ["Forward"] = "1つ前面へ移動",
            ["Backward"] = "1つ背面へ移動",
            ["ResetRotation"] = "回転をリセット",
            ["AlignLeft"] = "左揃え",
            ["AlignRight"] = "右揃え",
            ["AlignTop"] = "上揃え",
            ["AlignBottom"] = "下揃え",
            ["AlignCenter"] = "中央揃え",
            ["MiddleAlign"] = "上下中央揃え",
            ["DistributeHorizontal"] = "左右に均等配置",
            ["DistributeVertical"] = "上下に均等配置",
            ["BringToFront"] = "最前面へ移動",
            ["SendToBack"] = "最背面へ移動",
            ["MatchWidth"] = "幅を揃える",
            ["MatchHeight"] = "高さを揃える",
            ["MatchSize"] = "サイズを揃える",
            ["ToolbarDisplayMode"] = Pelrira.Reports.Maui.Engine.Localization.PelriraResources.ToolbarDisplayModeTooltip
        };
        // In English mode the Japanese table is replaced wholesale, so the lookup below uses the
        // English text.
        if (IsEnglish)
            japanese = english;
        // An unknown key falls back to the key itself; for example, a tag "Foo" gets the tooltip
        // "Foo".
        var text = japanese.GetValueOrDefault(key, key);
        button.ToolTip = text;
        button.Margin = new Thickness(2);
        button.Padding = new Thickness(7, 4, 7, 4);
        var icon = CreateArrangeVectorIcon(key);
        // Icon-only mode gives the button a minimum width of 34 so the 20-unit icon plus padding
        // stays square-ish.
        if (!settings.ShowToolbarText)
        {
            button.Content = icon;
            button.MinWidth = 34;
            return;
        }
        var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        content.Children.Add(icon);
        content.Children.Add(new TextBlock { Text = text, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        button.Content = content;
    }

    /// <summary>
    /// Maps a command key to WPF path mini-language drawn on a 24-unit grid. A Viewbox then scales
    /// it into a 20x20 icon. Legacy and newer keys share shapes, such as ToFront and BringToFront.
    /// Keys with no arm, such as Forward and Backward, get the default cross.
    /// </summary>
    private static Viewbox CreateArrangeVectorIcon(string command)
    {
        var data = command switch
        {
            "BringToFront" or "ToFront" => "M 5 7 H 15 V 17 H 5 Z M 9 3 H 19 V 13",
            "SendToBack" or "ToBack" => "M 5 11 H 15 V 21 H 5 Z M 9 7 H 19 V 17",
            "ResetRotation" => "M 20 12 A 8 8 0 1 1 17.6 6.3 M 17 2 V 7 H 12",
            "AlignLeft" => "M 5 3 V 21 M 8 6 H 19 V 10 H 8 M 8 14 H 16 V 18 H 8",
            "AlignRight" => "M 19 3 V 21 M 5 6 H 16 V 10 H 5 M 8 14 H 16 V 18 H 8",
            "AlignTop" => "M 3 5 H 21 M 6 8 V 18 H 10 V 8 M 14 8 V 13 H 18 V 8",
            "AlignBottom" => "M 3 19 H 21 M 6 6 V 16 H 10 V 6 M 14 11 V 16 H 18 V 11",
            "AlignCenter" => "M 12 3 V 21 M 5 8 H 19 V 10 H 5 M 8 14 H 16 V 16 H 8",
            "MiddleAlign" => "M 3 12 H 21 M 6 8 V 16 H 10 V 8 M 14 6 V 18 H 18 V 6",
            "DistributeHorizontal" => "M 4 5 V 19 M 20 5 V 19 M 9 8 V 16 H 12 V 8 M 15 10 V 14 H 18",
            "DistributeVertical" => "M 5 4 H 19 M 5 20 H 19 M 8 9 H 16 V 12 H 8 M 10 15 H 14 V 18 H 10",
            "MatchWidth" => "M 4 6 H 20 M 4 18 H 20 M 7 8 V 16 M 17 8 V 16",
            "MatchHeight" => "M 6 4 V 20 M 18 4 V 20 M 8 7 H 16 M 8 17 H 16",
            "MatchSize" => "M 6 6 H 18 V 18 H 6 Z M 10 10 H 14 V 14 H 10 Z",
            "ToolbarDisplayMode" => "M 5 19 L 18 6 M 14 6 H 19 V 11 M 8 19 H 11 V 16 H 19 V 8 H 16 V 5 H 5 V 14 H 8 Z",
            _ => "M 5 12 H 19 M 12 5 V 19"
        };
        // The transparent fill makes the enclosed areas of the path take part in hit testing,
        // unlike a null fill. The stroke colour is fixed and does not follow the theme brushes.
        var icon = new Viewbox { Width = 20, Height = 20, Child = new System.Windows.Shapes.Path { Data = Geometry.Parse(data), Stroke = new SolidColorBrush(Color.FromRgb(51, 65, 85)), StrokeThickness = 1.7, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round, Fill = Brushes.Transparent } };
        return icon;
    }
}
