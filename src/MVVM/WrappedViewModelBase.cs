/*
 * Base view model that wraps one source model. Setting SourceModel raises SourceModelChanged. The
 * base then unhooks the old model and hooks the new one through virtual methods that subclasses
 * override. It also reports every property as changed.
 */
using System;

namespace TelteRo.MVVM
{
	public abstract class WrappedViewModelBase<TSourceModel> : ViewModelBase
	{
		private TSourceModel sourceModel;

		public WrappedViewModelBase()
		{
			// Init is virtual and runs from the constructor, before a subclass constructor body;
			// an override that skips base.Init loses hook handling.
			Init();
		}

		public WrappedViewModelBase(TSourceModel sourceModel) : this()
		{
			SourceModel = sourceModel;
		}

		public event EventHandler<ValueChangeEventArgs<TSourceModel>> SourceModelChanged;

		public TSourceModel SourceModel
		{
			get { return sourceModel; }
			set
			{
				SetPropertyField(ref sourceModel, value, OnSourceModelChanged);

				// An empty property name tells WPF bindings that all properties changed, and it is
				// raised on every assignment.
				OnPropertyChanged(string.Empty);
			}
		}

		public TResult FromSourceModel<TResult>(Func<TSourceModel, TResult> func)
		{
			Check.ThrowIfArgIsNull(func, nameof(func));

			var model = SourceModel;

			if (Check.IsNull(model))
			{
				// With no model, callers get the default of TResult, e.g. null or 0, and func is
				// not called.
				return default(TResult);
			}

			return func(model);
		}

		protected virtual void Init()
		{
			SourceModelChanged += WrappedViewModelBase_SourceModelChanged;
		}

		protected virtual void OnSourceModelChanged(ValueChangeEventArgs<TSourceModel> args)
		{
			SourceModelChanged.Raise(this, args);
		}

		protected virtual void HookSourceModel(TSourceModel model)
		{
			
		}

		protected virtual void UnhookSourceModel(TSourceModel model)
		{
			
		}

		private void WrappedViewModelBase_SourceModelChanged(object sender, ValueChangeEventArgs<TSourceModel> e)
		{
			if (Check.IsNull(e))
			{
				return;
			}

			// The old model is released before the new one is hooked, so no model stays hooked
			// after replacement.
			e.OldValue.ForNotNull(UnhookSourceModel);
			e.NewValue.ForNotNull(HookSourceModel);
		}
	}
}
