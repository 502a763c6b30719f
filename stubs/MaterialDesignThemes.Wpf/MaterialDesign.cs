// Stand-in for the MaterialDesignThemes library (not served by NuGet here): only the members ZaltaLio uses.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

/// <summary>A white panel with rounded corners around its content.</summary>
public class Card : ContentControl
{
    public static readonly DependencyProperty UniformCornerRadiusProperty = DependencyProperty.Register(
        nameof(UniformCornerRadius), typeof(double), typeof(Card), new PropertyMetadata(2.0));

    public double UniformCornerRadius
    {
        get => (double)GetValue(UniformCornerRadiusProperty);
        set => SetValue(UniformCornerRadiusProperty, value);
    }

    /// <summary>
    /// The background is fixed to white and no shadow is drawn in this stub, unlike
    /// MaterialDesignThemes, whose Card takes its background from the theme and casts an elevation
    /// shadow.
    /// </summary>
    static Card() => BackgroundProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(Brushes.White));

    public Card()
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
        // double -> CornerRadius goes through CornerRadiusConverter.
        border.SetBinding(Border.CornerRadiusProperty, new Binding(nameof(UniformCornerRadius)) { RelativeSource = RelativeSource.TemplatedParent });
        border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        Template = new ControlTemplate(typeof(Card)) { VisualTree = border };
    }
}

public enum PackIconKind { Close, Delete, Snowflake }

/// <summary>Draws the icon as a text glyph in Foreground, over a transparent (clickable) square.</summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new FrameworkPropertyMetadata(PackIconKind.Close, FrameworkPropertyMetadataOptions.AffectsRender));

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected override Size MeasureOverride(Size constraint) => new(Math.Min(16, constraint.Width), Math.Min(16, constraint.Height));

    protected override void OnRender(DrawingContext dc)
    {
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        string glyph = Kind switch { PackIconKind.Delete => "🗑", PackIconKind.Snowflake => "❄", _ => "✕" };
        var text = new FormattedText(glyph, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI Symbol"),
            Math.Max(1, Math.Min(ActualWidth, ActualHeight) * 0.8), Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        dc.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
    }
}

public static class HintAssist
{
    // No floating label here: the hint is shown as the element's tooltip unless it has one.
    public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
        "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, (d, e) =>
        {
            if (d is FrameworkElement fe && (fe.ToolTip == null || Equals(fe.ToolTip, e.OldValue))) fe.ToolTip = e.NewValue;
        }));

    public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
}

/// <summary>An integer box: a TextBox with up/down buttons; Value is kept at or above Minimum.</summary>
public class NumericUpDown : UserControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((NumericUpDown)d).ShowValue(), (d, v) => Math.Max((int)v, ((NumericUpDown)d).Minimum)));

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(NumericUpDown),
        new PropertyMetadata(0, (d, e) => d.CoerceValue(ValueProperty)));

    public int Value { get => (int)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public int Minimum { get => (int)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

    private readonly TextBox _box = new() { Text = "0", VerticalContentAlignment = VerticalAlignment.Center };

    public NumericUpDown()
    {
        var up = new RepeatButton { Content = "▲", FontSize = 8 };
        var down = new RepeatButton { Content = "▼", FontSize = 8 };
        up.Click += (s, e) => Value++;
        down.Click += (s, e) => Value--;
        var buttons = new UniformGrid { Rows = 2, Children = { up, down } };
        DockPanel.SetDock(buttons, Dock.Right);
        Content = new DockPanel { Children = { buttons, _box } };
        _box.LostFocus += (s, e) => Commit();
        _box.PreviewKeyDown += (s, e) =>
        {
            if (e.Key == Key.Enter) Commit();
            else if (e.Key == Key.Up) Value++;
            else if (e.Key == Key.Down) Value--;
            else return;
            e.Handled = true;
        };
    }

    private void Commit()
    {
        if (int.TryParse(_box.Text, out int v)) Value = v;
        ShowValue();
    }

    private void ShowValue() => _box.Text = Value.ToString();
}
