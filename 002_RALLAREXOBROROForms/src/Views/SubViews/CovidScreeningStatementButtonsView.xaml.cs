/*
 * Builds a two-column screening section entirely in code, with no XAML markup. A top grid puts the
 * "all true" instruction beside the "any false" one, and a second grid puts the agree button under
 * the first and the notify button under the second. Both grids go into one vertical stack, which
 * becomes the view's content. The buttons have no click handlers: they get their commands by
 * binding to the BindingContext the host page passes down, so that context must expose both
 * command properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class CovidScreeningStatementButtonsView : ContentView
    {
		public CovidScreeningStatementButtonsView() {

			// Two star columns of weight 1 split the width evenly after the 20-unit gap, so each
			// label gets half. The button grid repeats this layout so each button sits under its
			// label.
			Grid myGrid = new Grid {

				ColumnDefinitions = {
					new ColumnDefinition {
					Width = new GridLength(1, GridUnitType.Star)
				},
				new ColumnDefinition {
					Width = new GridLength(1, GridUnitType.Star)
				}
			},
				ColumnSpacing = 20
			};

			StackLayout stackLayout = new StackLayout { };

			Label label1 = new Label
			{
				Style = (Style)App.Current.Resources["MediumLabel"],
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span{
							Text = "If all of these statements are "
						},
						new Span{
							FontFamily = (OnPlatform<string>)App.Current.Resources["BoldFontFamily"],
							FontSize = (double)App.Current.Resources["NormalFontSize"],
							Text = "TRUE,",
						},
						new Span{
							Text = " please click below the agree and continue."
						},
					}
				},

				Margin = new Thickness(0, 0, 0, 10),
				HorizontalTextAlignment = TextAlignment.Start
			};

			Label label2 = new Label
			{
				Style = (Style)App.Current.Resources["MediumLabel"],
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span{
							Text = "If any of these statements are "
						},
						new Span{
							FontFamily = (OnPlatform<string>)App.Current.Resources["BoldFontFamily"],
							FontSize = (double)App.Current.Resources["NormalFontSize"],
							Text = "FALSE,",
						},
						new Span{
							Text = " click below to notify LanvaTo immediately."
						},
					}
				},

				Margin = new Thickness(0, 0, 0, 10),
				HorizontalTextAlignment = TextAlignment.Start
			};

			myGrid.Children.Add(label1, 0, 0);
			myGrid.Children.Add(label2, 1, 0);

			stackLayout.Children.Add(myGrid);

			Grid btnGrid = new Grid {

				ColumnDefinitions = {
					new ColumnDefinition {
					Width = new GridLength(1, GridUnitType.Star)
				},
				new ColumnDefinition {
					Width = new GridLength(1, GridUnitType.Star)
				}
			},
				ColumnSpacing = 20
			};

			Button btnAgree = new Button
			{
				Text = "AGREE",
				Style= (Style)App.Current.Resources["GreenButton"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				
			};
			// The path is resolved against the inherited BindingContext. If that context has no
			// such property, Command stays null and tapping does nothing.
			btnAgree.SetBinding(Button.CommandProperty, new Binding("AgreeCommand"));

			Button btnNotify = new Button
			{
				Text = "NOTIFY US",
				Style = (Style)App.Current.Resources["SecondaryButton"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			btnNotify.SetBinding(Button.CommandProperty, new Binding("NotifyRALLAREXCommand"));

			btnGrid.Children.Add(btnAgree, 0, 0);
			btnGrid.Children.Add(btnNotify, 1, 0);

			stackLayout.Children.Add(btnGrid);


			this.Content = stackLayout;
		}
    }
}
