/*
 * Keeps a toggle image centred on the whole screen width inside this title view, and pulses a car
 * image while the shared MainViewModel reports an active call offer. The constructor binds the
 * view model, sets the pulse from its current state, and subscribes to size and property changes.
 * Page Appearing re-attaches that subscription and Disappearing detaches it and stops the pulse.
 * Any other BindingContext is swapped back to the shared view model.
 */
using System;
using System.ComponentModel;
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationTitleView : ContentView
    {
        /// <summary>
        /// Converts the screen centre into this view's coordinates, taking the view's right edge as
        /// the screen's right edge: a 400-wide page and a 300-wide view give 200 - 100 = 100, plus
        /// 10 on iOS.
        /// </summary>
        private double TitleBarAbsoluteCenter => (Application.Current.MainPage.Width / 2) - (Application.Current.MainPage.Width - Width) + _systemMarginRight;
        private readonly double _systemMarginRight = Device.RuntimePlatform == "iOS" ? 10 : 0;
        private readonly string _carScaleAnimation = "CarScaleAnimation";
        /// <summary>
        /// Resolved from the SimpleIoc container when the view is constructed and used as its only
        /// binding source.
        /// </summary>
        private readonly MainViewModel _viewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
        private Animation _animation;


        public NavigationTitleView()
        {
            BindingContext = _viewModel;

            InitializeComponent();

            HandleIsCallOfferActive();

            SizeChanged += NavigationTitleView_SizeChanged;

            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.IsCallOfferActive))
            {
                HandleIsCallOfferActive();
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The view model outlives the page: follow it only while the page shows
            if (Parent is Page page)
            {
                page.Appearing += (s, e) =>
                {
                    // Removing first leaves exactly one subscription, since the constructor
                    // already attached the handler and Appearing can fire repeatedly.
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // Catches up on IsCallOfferActive changes missed while detached.
                    HandleIsCallOfferActive();
                };
                page.Disappearing += (s, e) =>
                {
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    AnimationExtensions.AbortAnimation(this, _carScaleAnimation);
                };
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Null is let through; any other object is replaced by the shared view model.
            if (BindingContext != null && BindingContext != _viewModel)
            {
                BindingContext = _viewModel;
            }
        }

        private void NavigationTitleView_SizeChanged(object sender, EventArgs e)
        {
            // Positioning waits until the view has a real size.
            if (Width > 0 && Height > 0)
            {
                UpdateToggleLocation();
            }
        }

        private void UpdateToggleLocation()
        {
            // Uses the requested sizes, not measured ones: a centre of 110 and a width request of
            // 40 give x = 90.
            var x = TitleBarAbsoluteCenter - ToggleSvg.WidthRequest / 2;
            var y = Height / 2.0 - ToggleSvg.HeightRequest / 2;

            AbsoluteLayout.SetLayoutBounds(ToggleSvg, new Rectangle(x, y, ToggleSvg.WidthRequest, ToggleSvg.HeightRequest));
        }

        void HandleIsCallOfferActive()
        {
            if (_viewModel.IsCallOfferActive)
            {
                // The animation is built once and reused by every later Commit.
                if (_animation == null)
                {
                    _animation = new Animation();

                    _animation.Add(0, 0.5, new Animation(
                                                v => RunsCarSvg.Scale = v,
                                                1,
                                                1.1));

                    _animation.Add(0.5, 1, new Animation(
                                              v => RunsCarSvg.Scale = v,
                                              1.1,
                                              1));
                }

                // 16 ms frames over one second scale the car 1 → 1.1 → 1; the repeat callback
                // returns true, so it loops until aborted by name.
                _animation.Commit(this, _carScaleAnimation, 16, 1000, null, null, () => true);
            }
            else
                AnimationExtensions.AbortAnimation(this, _carScaleAnimation);

        }
    }
}
