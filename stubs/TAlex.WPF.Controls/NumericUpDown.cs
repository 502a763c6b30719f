// Stand-in for the TAlex.WPF.Controls library (not served by NuGet here): only the members ZaltaLio uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TAlex.WPF.Controls;

/// <summary>A decimal box: a TextBox with up/down buttons (and arrow keys, step 1); Value is kept within [Minimum, Maximum].</summary>
public class NumericUpDown : UserControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, Clamp));

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(decimal), typeof(NumericUpDown),
        new PropertyMetadata(0m, (d, e) => d.CoerceValue(ValueProperty)));

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(decimal), typeof(NumericUpDown),
        new PropertyMetadata(decimal.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

    public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(nameof(DecimalPlaces), typeof(int), typeof(NumericUpDown),
        new PropertyMetadata(0, (d, e) => ((NumericUpDown)d).ShowValue()));

    public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

    public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public decimal Minimum { get => (decimal)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public decimal Maximum { get => (decimal)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public int DecimalPlaces { get => (int)GetValue(DecimalPlacesProperty); set => SetValue(DecimalPlacesProperty, value); }

    public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
    {
        add => AddHandler(ValueChangedEvent, value);
        remove => RemoveHandler(ValueChangedEvent, value);
    }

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

    private static object Clamp(DependencyObject d, object value)
    {
        var n = (NumericUpDown)d;
        return Math.Max(n.Minimum, Math.Min(n.Maximum, (decimal)value));
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var n = (NumericUpDown)d;
        n.ShowValue();
        n.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue, ValueChangedEvent));
    }

    private void Commit()
    {
        if (decimal.TryParse(_box.Text, out decimal v)) Value = v;
        ShowValue();
    }

    // Shown with DecimalPlaces decimals, unless that would hide part of the value.
    private void ShowValue() => _box.Text = Math.Round(Value, DecimalPlaces) == Value ? Value.ToString("F" + DecimalPlaces) : Value.ToString();
}
