/*
 * Helpers for registering WPF dependency properties from a property-selecting lambda and for
 * watching value changes on one instance. The registration overloads funnel into the one taking an
 * owner-and-arguments handler, which reads the property's name and type from the expression and
 * wraps the handler in PropertyMetadata with typed old and new values. The hook helpers go through
 * DependencyPropertyDescriptor for the property's owner type.
 */
namespace TelteRo
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows;
    using System.ComponentModel;
    using Lambdas;

    public static class WpfExtensions
    {
        #region Dependency Properties

        /// <summary>
        /// Registers with no change callback: the null cast picks the handler overload, which then
        /// uses plain Register.
        /// </summary>
        public static DependencyProperty RegisterDependecyProperty<TOwner, TPropertyType>(Expression<Func<TOwner, TPropertyType>> lambdaProperty)
            where TOwner : DependencyObject
            => RegisterDependecyProperty(lambdaProperty, (Action<TOwner, ValueChangeEventArgs<TPropertyType>>)null);

        public static DependencyProperty RegisterDependecyProperty<TOwner, TPropertyType>(Expression<Func<TOwner, TPropertyType>> lambdaProperty, Func<TOwner, Action<ValueChangeEventArgs<TPropertyType>>> changedHandlerProvider)
           where TOwner : DependencyObject
        {
            Action<TOwner, ValueChangeEventArgs<TPropertyType>> changedHandlerProviderImpl = null;

            if (changedHandlerProvider != null)
            {
                // The provider is asked for a handler on each change, per owner instance, and a
                // null result skips the notification; for example, a provider returning an
                // instance's own method makes each change call that instance's method.
                changedHandlerProviderImpl = (sender, args) =>
                {
                    var changedHandler = changedHandlerProvider(sender);

                    changedHandler?.Invoke(args);
                };
            }

            return RegisterDependecyProperty(lambdaProperty, changedHandlerProviderImpl);
        }

        public static DependencyProperty RegisterDependecyProperty<TOwner, TPropertyType>(Expression<Func<TOwner, TPropertyType>> lambdaProperty, Action<TOwner, ValueChangeEventArgs<TPropertyType>> changedHandler)
            where TOwner : DependencyObject
        {
            Check.ThrowIfArgIsNull(lambdaProperty, nameof(lambdaProperty));

            var lambdaInfo = lambdaProperty.ExtractTypeMemberInfo();
            // The selected member must be a property, as in x => x.Title, since its name and type
            // become the registration's.
            var lambdaPropertyInfo = (PropertyInfo)lambdaInfo;

            DependencyProperty dependencyProperty;
            if (changedHandler == null)
            {
                // Without a handler the property gets WPF's default metadata.
                dependencyProperty = DependencyProperty.Register(lambdaPropertyInfo.Name, lambdaPropertyInfo.PropertyType, typeof(TOwner));
            }
            else
            {
                dependencyProperty = DependencyProperty.Register(
                    lambdaPropertyInfo.Name,
                    lambdaPropertyInfo.PropertyType,
                    typeof(TOwner),
                    new PropertyMetadata((sender, args) =>
                    {
                        // Callbacks for senders that are not TOwner are dropped.
                        var tsender = sender as TOwner;
                        if (tsender == null)
                            return;

                        // The untyped old and new values are cast to TPropertyType so the handler
                        // receives them typed.
                        var oldValue = ((TPropertyType)(args.OldValue));
                        var newValue = ((TPropertyType)(args.NewValue));

                        var changeArgs = new ValueChangeEventArgs<TPropertyType>(oldValue, newValue);

                        changedHandler(tsender, changeArgs);
                    }));
            }

            return dependencyProperty;
        }

        public static void HookDependencyPropertyChangedEvent<TInstance>(this TInstance self, DependencyProperty property, EventHandler handler)
            where TInstance : DependencyObject
        {
            Check.ThrowIfArgIsNull(self, nameof(self));
            Check.ThrowIfArgIsNull(property, nameof(property));
            Check.ThrowIfArgIsNull(handler, nameof(handler));

            // The descriptor is looked up for the property's owner type; handlers added through it
            // fire whenever the value changes on self.
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);

            descriptor.AddValueChanged(self, handler);
        }

        public static void UnhookDependencyPropertyChangedEvent<TInstance>(this TInstance self, DependencyProperty property, EventHandler handler)
            where TInstance : DependencyObject
        {
            Check.ThrowIfArgIsNull(self, nameof(self));
            Check.ThrowIfArgIsNull(property, nameof(property));
            Check.ThrowIfArgIsNull(handler, nameof(handler));

            var descriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);

            descriptor.RemoveValueChanged(self, handler);
        }

        public static void RehookDependencyPropertyChangedEvent<TInstance>(this TInstance self, DependencyProperty property, EventHandler handler)
            where TInstance : DependencyObject
        {
            Check.ThrowIfArgIsNull(self, nameof(self));
            Check.ThrowIfArgIsNull(property, nameof(property));
            Check.ThrowIfArgIsNull(handler, nameof(handler));

            var descriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);

            // Removing first means repeated calls leave one registration of the handler rather
            // than stacking them.
            descriptor.RemoveValueChanged(self, handler);
            descriptor.AddValueChanged(self, handler);
        }

        #endregion
    }
}
