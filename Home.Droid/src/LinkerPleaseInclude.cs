/*
 * Touches events, properties, constructors and methods of Android widgets, change-notification
 * interfaces, commands and MvvmCross binding types so that static references to them exist. Each
 * Include overload subscribes to an event or reads and writes a property that bindings otherwise
 * reach only by reflection.
 */
using System.Windows.Input;
using Android.Widget;
using Android.Views;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.IoC;

namespace Home.Droid
{
	// This file is never called - it's just here to ensure that the
	// Xamarin linker includes the appropriate methods when
	// doing per-assembly linking
	public class LinkerPleaseInclude
	{
		public void Include(Button button)
		{
            // The ?? expression reads Text and writes it back, which references both the getter
            // and the setter without changing the value.
            button.Click += (s, e) => { button.Text = button.Text ?? ""; };
		}

		public void Include(CheckBox checkBox)
		{
            checkBox.CheckedChange += (s, e) => { checkBox.Checked = !checkBox.Checked; };
		}

		public void Include(Switch @switch)
		{
            @switch.CheckedChange += (s, e) => { @switch.Checked = !@switch.Checked; };
		}

		public void Include(View view)
		{
			view.Click += (sender, e) => { view.ContentDescription = view.ContentDescription ?? ""; };
		}

		public void Include(TextView text)
		{
            text.AfterTextChanged += (sender, args) => { text.Text = text.Text ?? ""; };
            // Reading and writing Hint references both of its accessors.
            text.Hint = text.Hint ?? "";
		}

		public void Include(CheckedTextView text)
		{
			text.AfterTextChanged += (sender, args) => { text.Text = text.Text ?? ""; };
            text.Hint = text.Hint ?? "";
		}

		public void Include(CompoundButton cb)
		{
			cb.CheckedChange += (sender, args) => { cb.Checked = !cb.Checked; };
		}

		public void Include(SeekBar sb)
		{
            // Adding 1 to the read value makes the setter call depend on the getter, so both
            // Progress accessors are referenced.
            sb.ProgressChanged += (s, e) => { sb.Progress = 1 + sb.Progress; };
		}

		public void Include(RadioGroup radioGroup)
		{
            radioGroup.CheckedChange += (sender, args) => { radioGroup.Check(args.CheckedId); };
		}

		public void Include(RadioButton radioButton)
		{
			radioButton.CheckedChange += (sender, args) => { radioButton.Checked = args.IsChecked; };
		}

		public void Include(RatingBar ratingBar)
		{
			ratingBar.RatingBarChange += (sender, e) => { ratingBar.Rating = 0 + ratingBar.Rating; };
		}

		public void Include(Activity act)
		{
			act.Title = act.Title ?? "";
		}

		public void Include(INotifyCollectionChanged changed)
		{
			changed.CollectionChanged += (sender, e) => {
				// Formatting all five event-argument properties references each of their getters;
				// the resulting string is discarded.
				string s = string.Format("{0} {1} {2} {3} {4}",
					e.Action,
					e.NewItems,
					e.NewStartingIndex,
					e.OldItems,
					e.OldStartingIndex);
			};
		}

		public void Include(ICommand command)
		{
            // References CanExecute and Execute, each with a null parameter.
            command.CanExecuteChanged += (s, e) => { if (command.CanExecute(null)) command.Execute(null); };
		}

		public void Include(MvxPropertyInjector injector)
		{
			// Assigning a new instance references the parameterless constructor.
			injector = new MvxPropertyInjector();
		}

		public void Include(INotifyPropertyChanged changed)
		{
            changed.PropertyChanged += (s, e) => { var t = e.PropertyName; };
		}

		public void Include(MvxTaskBasedBindingContext context)
		{
			context.Dispose();
			// Disposing both the passed and a newly built context references Dispose and the
			// parameterless constructor.
			new MvxTaskBasedBindingContext().Dispose();
		}
	}
}
