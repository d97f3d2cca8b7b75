/*
 * Builds the footer row of the device list. It holds a button that runs an add-device command, and
 * a label whose layout text is used as a key into a localisation cache. The constructor finds both
 * views. It swaps the label text for the cached translation and subscribes to that entry's
 * changes, so the label follows later translation updates. It then hooks the button click once.
 * Dispose removes both handlers.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Helper.Models.Localisation;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform;

namespace Home.Droid.Views.StartScreen
{
    public class AddDeviceFooterViewHolder : MvxRecyclerViewHolder
    {
        private readonly IMvxAsyncCommand _addDeviceCommand;
        private Button _addDeviceButton;
        private TextView _addDeviceText;
        /// <summary>
        /// Holds the key read from the layout text; it stays empty until InitializeViews runs.
        /// </summary>
        private string _textCacheKey = string.Empty;

        public AddDeviceFooterViewHolder(View itemView, IMvxAndroidBindingContext context, IMvxAsyncCommand addDeviceCommand) : base(itemView, context)
        {
            _addDeviceCommand = addDeviceCommand;
            InitializeViews(itemView);
            SetupExecuteOnClick();
        }

        private void InitializeViews(View rootView)
        {
            _addDeviceButton = rootView.FindViewById<Button>(Resource.Id.buttonConnect);
            _addDeviceText = rootView.FindViewById<TextView>(Resource.Id.add_device);

            // The key must be read before the next line overwrites the text with the translation.
            // After that, the label no longer holds the key, and OnTranslationUpdated and Dispose
            // both depend on this saved copy.
            _textCacheKey = _addDeviceText.Text;
            _addDeviceText.Text = Loca[_textCacheKey].Value;
            Loca[_textCacheKey].PropertyChanged += OnTranslationUpdated;
        }

        private void OnTranslationUpdated(object sender, PropertyChangedEventArgs e)
        {
            _addDeviceText.Text = Loca[_textCacheKey].Value;
        }

        /// <summary>
        /// Resolved from the container on each access. If the indexer returns a different entry
        /// object for the same key, the unsubscribe in Dispose would miss the handler added here.
        /// </summary>
        public static ILocaStringCache Loca => Mvx.Resolve<ILocaStringCache>();

        /// <summary>
        /// Guards the click subscription so that repeated setup calls attach the handler only once
        /// per holder.
        /// </summary>
        private bool _isSetupButtonClickCalled;
        private void SetupExecuteOnClick()
        {
            if (!_isSetupButtonClickCalled)
            {
                _isSetupButtonClickCalled = true;
                _addDeviceButton.Click += OnAddDeviceClicked;
            }
        }

        private void OnAddDeviceClicked(object sender, EventArgs e)
        {
            // With a null command, a click does nothing.
            if (_addDeviceCommand != null)
            {
                _addDeviceCommand.Execute();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (_addDeviceButton != null)
                {
                    _addDeviceButton.Click -= OnAddDeviceClicked;
                }

                Loca[_textCacheKey].PropertyChanged -= OnTranslationUpdated;
            }

            base.Dispose(disposing);
        }
    }
}
