/*
 * Shows a portrait screen that lists selectable languages in a vertical recycler, bound to
 * SelectLanguageViewModel through MvvmCross. OnCreate inflates and translates the layout, looks up
 * the views, configures the recycler, then applies the bindings; the later steps rely on the
 * fields set in ViewSetup. The adapter hands the view model's language-selected command to every
 * cell holder it creates. Each holder binds its SelectableLanguage item's name and selection
 * state, and sends clicks on its button to that command with the item. The template selector gives
 * every item one layout.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using Android.OS;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using Home.Core.ViewModels.Menu;
using Home.Core.ValueConvertors;
using Android.Views;
using Home.Core.ViewModels;
using Home.Core.Models;
using Android.Content;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Home.Droid.Views.Menu
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleInstance)]
	[AnimatedActivityPresentation(CallingActivityAnimation = Resource.Animation.push_up_in,
                                  ShowActivityAnimation = Resource.Animation.fake_in,
								  FinishActivityAnimation = Resource.Animation.push_up_out)]
	public class SelectLanguageView : MvxAppCompatActivity<SelectLanguageViewModel>
    {
        private MvxRecyclerView languagesRecyclerView;

        private TextView headlineLabel;
		private TextView subTitleLabel;

        private AppCompatImageButton closeButton;
		private Button infoButton;
		private View infoView;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.selectlanguageview);

            var f = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            // Runs after SetContentView, so the inflated view tree under the content root exists
            // when it is passed in.
            Utils.MvxLocaExtension.TranslateUI(this, f);

            ViewSetup();
            SetRecyclerView();
            DataSetup();
        }

        private void ViewSetup()
        {
            languagesRecyclerView = base.FindViewById<MvxRecyclerView>(Resource.Id.languagesRecyclerView);

            headlineLabel = base.FindViewById<TextView>(Resource.Id.infoHeadlineLabel);

            closeButton = base.FindViewById<AppCompatImageButton>(Resource.Id.closeImageButton);
            // Visibility is read once here rather than bound, so later changes to
            // IsLanguageSelectedAtFirstStart do not show or hide the close button.
            closeButton.Visibility = (ViewModel.IsLanguageSelectedAtFirstStart) ? ViewStates.Visible : ViewStates.Gone;

            infoButton = base.FindViewById<Button>(Resource.Id.chooseButton);
            infoView = (View)FindViewById(Resource.Id.backgroundView);
            subTitleLabel = base.FindViewById<TextView>(Resource.Id.infoSubTitleLabel);
        }

        private void SetRecyclerView()
        {
            languagesRecyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
            // The cast exposes the Android binding context the adapter needs, and the command is
            // stored so every cell holder can raise selections with it.
            var adapter = new SelectableLanguageCellAdapter((IMvxAndroidBindingContext)BindingContext, ViewModel.LanguageSelectedCommand);
            languagesRecyclerView.Adapter = adapter;
            // Without a selector the recycler would not know which cell layout to inflate for the
            // items.
            languagesRecyclerView.ItemTemplateSelector = new SelectLanguageRecyclerViewTemplateSelector();
        }

        void DataSetup()
        {
            var set = this.CreateBindingSet<SelectLanguageView, SelectLanguageViewModel>();

			set.Bind(headlineLabel)
			   .To(vm => vm.Loca["CurrentLanguage"].Value);

            set.Bind(languagesRecyclerView)
               .For(v => v.ItemsSource)
               .To(vm => vm.AllLanguages);

			set.Bind(closeButton)
			   .For("Command")
			   .To(vm => vm.CloseCommand);

			// The negation makes this button the counterpart of the close button: when
			// IsLanguageSelectedAtFirstStart is true, the close button is visible and this button
			// is disabled; when it is false, the close button is gone and this button is enabled.
			set.Bind(infoButton)
			   .For("Enabled")
			   .To(vm => vm.IsLanguageSelectedAtFirstStart)
               .WithConversion(new NegateValueConverter(), null);

            set.Bind(infoButton)
               .For("Command")
               .To(vm => vm.ShowFirstStartScreen);


            // The background view's enabled state follows demo mode, and the next binding colours
            // it with the demo mode colour through the custom background target.
            set.Bind(infoView)
               .For("Enabled")
               .To(vm => vm.AppState.IsDemoModeActive);

            set.Bind(infoView)
               .For(MvxViewBackgroundTargetBinding.PropertyName)
               .To(vm => vm.Colors.DemoModeColor);


			set.Bind(subTitleLabel)
			   .To(vm => vm.Loca["InfoArabicSubTitle"].Value);


			// None of the bindings declared above take effect until Apply runs, so it must come
			// after the last Bind.
			set.Apply();
        }
    }



    public class SelectableLanguageCellAdapter : MvxRecyclerAdapter
	{
		private IMvxCommand<SelectableLanguage> itemSelectedCommand;

		public SelectableLanguageCellAdapter(IMvxAndroidBindingContext bindingContext, IMvxCommand<SelectableLanguage> itemSelectedCommand) : base(bindingContext)
		{
			this.itemSelectedCommand = itemSelectedCommand;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// Each holder gets its own binding context, so its data context can be one list item,
			// while it shares the adapter's layout inflater holder.
			var bindingContext = new MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);

			var cellView = InflateViewForHolder(parent, viewType, bindingContext);



			return new SelectableLanguageCellViewHolder(cellView, bindingContext, this.itemSelectedCommand);
		}
	}


	public class SelectableLanguageCellViewHolder : MvxRecyclerViewHolder
	{

		private TextView nameLabel;
        private ImageView mainImageView;

		private Android.Widget.Button clickProxy;
		/// <summary>
		/// Guards against attaching the Click handler twice, which would execute the command twice
		/// per tap.
		/// </summary>
		private bool isClickProxyHooked;

		private IMvxCommand<SelectableLanguage> itemSelectedCommand;

		public SelectableLanguageCellViewHolder(Android.Views.View itemView, IMvxAndroidBindingContext context, IMvxCommand<SelectableLanguage> itemSelectedCommand) : base(itemView, context)
		{
			this.itemSelectedCommand = itemSelectedCommand;

			SetupViews(itemView);

			SetupBinding();

			AddClickProxy();
		}

		private void SetupViews(Android.Views.View itemView)
		{
            nameLabel = itemView.FindViewById<TextView>(Resource.Id.nameLabel);
            mainImageView = itemView.FindViewById<ImageView>(Resource.Id.mainImageView);
			clickProxy = itemView.FindViewById<Button>(Resource.Id.tagChooseButton);
		}

		private void SetupBinding()
		{
			// DelayBind defers the binding set until the holder's data context is attached, which
			// happens when the recycler binds an item.
			this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<SelectableLanguageCellViewHolder, SelectableLanguage>();

				set.Bind(nameLabel)
				   .To(vm => vm.Name.Value);


                set.Bind(mainImageView)
                   .For("Visibility")
                   .To(vm => vm.IsSelected);



				set.Apply();
			});
		}





        private void AddClickProxy()
        {
            if (!this.isClickProxyHooked)
            {
                this.isClickProxyHooked = true;
                this.clickProxy.Click += ClickProxy_Click;
            }
        }

        /// <summary>
        /// Holders are recycled, so the item passed to the command is read from the current data
        /// context at click time, not at construction. A null command makes the tap do nothing.
        /// </summary>
        private void ClickProxy_Click(object sender, System.EventArgs e)
		{
			if (this.itemSelectedCommand != null)
			{
				this.itemSelectedCommand.Execute(this.Language);
			}
		}

		private SelectableLanguage Language => (SelectableLanguage)BindingContext.DataContext;
    }

	public class SelectLanguageRecyclerViewTemplateSelector : IMvxTemplateSelector
	{
		public int GetItemLayoutId(int fromViewType)
		{
            return Resource.Layout.selectlanguagecellview;
		}

		public int GetItemViewType(object forItemObject)
		{
			// Every item gets view type 0, and GetItemLayoutId ignores the type, so all cells use
			// the same layout.
			return 0;
		}
	}
}
