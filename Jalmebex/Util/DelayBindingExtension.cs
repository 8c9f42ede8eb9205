/*
 * A XAML markup extension that collects the usual Binding settings plus a Delay, builds a Binding
 * from them and passes it to DelayBinding.SetBinding. That call forces two-way, explicit-update
 * mode, attaches the binding to the target, and creates a DelayBinding that watches the target
 * property and calls UpdateSource only after the delay has passed without further changes. The
 * extension's result is the target's current value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Globalization;

namespace Jalmebex.Util
{
    [MarkupExtensionReturnType(typeof(object))]
    public class DelayBindingExtension : MarkupExtension
    {
        public DelayBindingExtension()
        {
            // Default wait of half a second between the last change and the write to the source.
            Delay = TimeSpan.FromSeconds(0.5);
        }

        public DelayBindingExtension(PropertyPath path) : this()
        {
            Path = path;
        }

        [ConstructorArgument("path")]
        public PropertyPath Path { get; set; }

        public IValueConverter Converter { get; set; }
        [TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))]
        public CultureInfo ConverterCulture { get; set; }
        public object ConverterParameter { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public object Source { get; set; }
        public bool ValidatesOnDataErrors { get; set; }
        public bool ValidatesOnExceptions { get; set; }

        public TimeSpan Delay { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Without a provide-value target, or when the target is not a dependency object with a
            // dependency property, no binding is made and null is returned.
            IProvideValueTarget provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (provideValueTarget != null)
            {
                DependencyObject bindingTarget = provideValueTarget.TargetObject as DependencyObject;
                DependencyProperty bindingTargetProperty = provideValueTarget.TargetProperty as DependencyProperty;

                if (bindingTargetProperty == null || bindingTarget == null)
                    return null;

                Binding binding = new Binding();

                binding.Path = Path;
                binding.Converter = Converter;
                binding.ConverterCulture = ConverterCulture;
                binding.ConverterParameter = ConverterParameter;
                // A Binding lets only one of ElementName, RelativeSource and Source be in use, so
                // only the non-null ones are copied.
                if (ElementName != null)
                    binding.ElementName = ElementName;
                if (RelativeSource != null)
                    binding.RelativeSource = RelativeSource;
                if (Source != null)
                    binding.Source = Source;
                binding.ValidatesOnDataErrors = ValidatesOnDataErrors;
                binding.ValidatesOnExceptions = ValidatesOnExceptions;

                return DelayBinding.SetBinding(bindingTarget, bindingTargetProperty, Delay, binding);
            }
            return null;
        }
    }

    /// <summary>
    /// Restarts a timer on every change the user makes to the target property and pushes the value
    /// to the source when the timer fires.
    /// </summary>
    public class DelayBinding
    {
        private readonly BindingExpressionBase bindingExpression;
        private readonly DispatcherTimer timer;
        private readonly FrameworkElement element;

        protected DelayBinding(BindingExpressionBase bindingExpression, DependencyObject bindingTarget, DependencyProperty bindingTargetProperty, TimeSpan delay)
        {
            this.bindingExpression = bindingExpression;
            // The value-changed handler is registered for the concrete target type; it also keeps
            // this instance reachable, since SetBinding does not store it.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(bindingTargetProperty, bindingTarget.GetType());
            descriptor.AddValueChanged(bindingTarget, OnTargetPropertyChanged);
            element = bindingTarget as FrameworkElement;
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(OnTimerTick);
            timer.Interval = delay;
        }

        private void OnTargetPropertyChanged(object sender, EventArgs e)
        {
            timer.Stop();
            // Only a change made while the element has keyboard focus is written back, so a value
            // that came from the source is not; the write still happens if focus leaves before
            // the timer fires. element is null when the target is not a FrameworkElement.
            if (element == null || element.IsKeyboardFocused)
                timer.Start();
        }

        /// <summary>
        /// Stopping the timer makes each burst of changes give one write. Example: with a 0.5 s
        /// delay, changes at 0, 0.3 and 0.6 s restart the timer each time, and UpdateSource runs
        /// once, near 1.1 s.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            timer.Stop();
            if (bindingExpression != null)
                bindingExpression.UpdateSource();
        }

        public static object SetBinding(DependencyObject bindingTarget,
                DependencyProperty bindingTargetProperty,
                TimeSpan delay,
                Binding binding)
        {
            // TwoWay lets target changes reach the source, and Explicit keeps WPF from writing on
            // its own, so the timer tick is the only place the source is updated.
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            var bindingExpression = BindingOperations.SetBinding(bindingTarget, bindingTargetProperty, binding);

            new DelayBinding(bindingExpression, bindingTarget, bindingTargetProperty, delay);
            // Returns the value the binding has already placed on the target, which becomes the
            // markup extension's result.
            return bindingTarget.GetValue(bindingTargetProperty);
        }
    }
}
