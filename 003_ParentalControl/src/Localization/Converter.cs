/*
 * Lets XAML use {Localize ...} to get strings that update when the culture changes.
 * LocalizeExtension builds a MultiBinding whose first source is always
 * LocalizationManager.CurrentCulture, optionally followed by a key binding and then a count
 * binding. Each culture change runs LocalizationConverter again. The converter chooses a lookup
 * from the number of values it receives. When the main lookup returns null, it falls back to a key
 * built from the target element's name and property name. LocalizationEntry holds a value with
 * optional zero and plural forms.
 */
#region

using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using static System.Linq.Enumerable;

#endregion

namespace ParentalControl.Localization
{
    public class LocalizationConverter : IMultiValueConverter
    {
        /// <summary>
        /// _key is the Key from XAML; _alternativeKey has the form "ElementName_PropertyName" and
        /// is used only when the main lookup returns null.
        /// </summary>
        private readonly string _key;
        private readonly string _alternativeKey;

        public LocalizationConverter(string key, string alternativeKey)
        {
            _key = key;
            _alternativeKey = alternativeKey;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The number of values follows the bindings added: culture, plus KeySource and/or
            // CountSource. For example, with only CountSource there are two values, no string
            // among them, so the plural branch runs with _key.
            switch (values.Length)
            {
                // (value, culture) -> GetValue()
                case 2:
                {
                    // Check whether a key is passed among the values
                    var potentialKey = values.FirstOrDefault(v => v is string);
                    // With no string present, the value that is not a CultureInfo is the count;
                    // for example, values (culture, 3) become GetValue(_key, 3).
                    if (potentialKey == null)
                    {
                        // Localized with custom measure (plurals)
                        var plural = System.Convert.ToInt32(values.First(v => !(v is CultureInfo)));
                        return LocalizationManager.Instance.GetValue(_key, plural) ??
                               LocalizationManager.Instance.GetValue(_alternativeKey, plural, false);
                    }


                    // A string among two values is used as the key itself, so _key plays no part
                    // in this case.
                    return LocalizationManager.Instance.GetValue(potentialKey as string) ??
                           LocalizationManager.Instance.GetValue(_alternativeKey, false);
                }
                // (value, countSource, culture) -> GetValue(count)
                case 3:
                {
                    // Get key candidate
                    var key = values.First(v => v is string);
                    // Get localization measure
                    var plural = System.Convert.ToInt32(values.First(v => v != key && !(v is CultureInfo)));
                    // The first string is the key and the other non-culture value is the count.
                    // The key binding must yield a string, or First throws
                    // InvalidOperationException.
                    return LocalizationManager.Instance.GetValue(key as string, plural) ??
                           LocalizationManager.Instance.GetValue(_alternativeKey, plural, false);
                }
                // (culture) / () -> GetValue(key)
                default:
                    // With only the culture value, or none, the static _key is looked up, then the
                    // fallback key.
                    return LocalizationManager.Instance.GetValue(_key) ??
                           LocalizationManager.Instance.GetValue(_alternativeKey, false);
            }
        }

        /// <summary>
        /// One-way only; writing back through this converter always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Immutable; zero and plural forms default to null when not given.
    /// </summary>
    public class LocalizationEntry
    {
        public string Value { get; }

        public string ZeroValue { get; }

        public string PluralValue { get; }

        public LocalizationEntry(string value, string zeroValue = null, string pluralValue = null)
        {
            Value = value;
            ZeroValue = zeroValue;
            PluralValue = pluralValue;
        }
    }

    /// <summary>
    /// Constructors cover a fixed key, a fixed key with a count binding, or both key and count as
    /// bindings.
    /// </summary>
    public class LocalizeExtension : MarkupExtension
    {
        public string Key { get; set; }

        public Binding KeySource { get; set; }

        public Binding CountSource { get; set; }

        public LocalizeExtension()
        {
        }

        public LocalizeExtension(string key)
        {
            Key = key;
        }

        public LocalizeExtension(string key, Binding countSource)
        {
            Key = key;
            CountSource = countSource;
        }

        public LocalizeExtension(Binding keySource, Binding countSource)
        {
            KeySource = keySource;
            CountSource = countSource;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider as IProvideValueTarget;
            // TargetObject is null when the target is not a FrameworkElement, so the fallback key
            // loses its name part; for example, "_Text".
            var rootObject = target?.TargetObject as FrameworkElement;
            var targetProperty = target?.TargetProperty as DependencyProperty;
            // For example, a TextBlock named Header with its Text property gives "Header_Text".
            var resourceKey = $"{rootObject?.Name}_{targetProperty?.Name}";

            // Instantiate converter
            var converter = new LocalizationConverter(Key, resourceKey);

            // Instantiate binding
            var binding = new MultiBinding
            {
                Converter = converter,
                NotifyOnSourceUpdated = true
            };

            // Add 1st binding
            binding.Bindings.Add(new Binding
            {
                Source = LocalizationManager.Instance,
                Path = new PropertyPath(nameof(LocalizationManager.CurrentCulture))
            });

            // Check whether key is specified via a binding (i.e. from View Model)
            if (KeySource != null)
            {
                // Add 2nd binding
                binding.Bindings.Add(KeySource);
            }

            // Check whether countSource is specified via a binding (i.e. from View Model)
            if (CountSource != null)
            {
                // Add 3rd binding
                binding.Bindings.Add(CountSource);
            }

            // Provide value
            return binding.ProvideValue(serviceProvider);
        }
    }
}
