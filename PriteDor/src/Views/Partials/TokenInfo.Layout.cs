/*
 * Builds a scrolling, code-only view of subject, issuer and validity rows, each bound to a
 * property of the BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace PriteDor.Views.Partials
{
	public partial class TokenInfo : ContentView
	{
		/// <summary>
		/// Each row pairs a fixed caption with a value label bound by path.
		/// </summary>
		private void InitializeComponent()
		{
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			SetDynamicResource(BackgroundColorProperty, "PageBg");
			SetValue(NavigationPage.HasNavigationBarProperty, false);

			var sectionHeaderStyle = new Style(typeof(StackLayout))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("SectionHeaderBg") },
					new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10, 5) }
				}
			};
			Resources.Add("SectionHeaderStyle", sectionHeaderStyle);

			var sectionItemStyle = new Style(typeof(StackLayout))
			{
				Setters =
				{
					new Setter { Property = View.MarginProperty, Value = new Thickness(0, 5) },
					new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }
				}
			};
			Resources.Add("SectionItemStyle", sectionItemStyle);

			var infoItemStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
					new Setter { Property = Label.FontSizeProperty, Value = 13d },
					new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("LblTrans40") }
				}
			};
			Resources.Add("InfoItemStyle", infoItemStyle);

			var infoValueStyle = new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand },
					new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
					new Setter { Property = Label.FontSizeProperty, Value = 13d },
					new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("Lbl") }
				}
			};
			Resources.Add("InfoValueStyle", infoValueStyle);

			StackLayout CreateHeader(string text)
			{
				var header = new StackLayout { Style = sectionHeaderStyle };
				var title = new Label { FontSize = 13, Text = text };
				title.SetDynamicResource(Label.TextColorProperty, "Lbl");
				header.Children.Add(title);
				return header;
			}

			StackLayout CreateSection()
			{
				return new StackLayout
				{
					Margin = new Thickness(10, 0),
					Padding = new Thickness(0, 10)
				};
			}

			StackLayout CreateItem(string caption, string path, string stringFormat = null)
			{
				var item = new StackLayout { Style = sectionItemStyle };
				item.Children.Add(new Label { Style = infoItemStyle, Text = caption });
				var value = new Label { Style = infoValueStyle };
				value.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
				item.Children.Add(value);
				return item;
			}

			var subjectSection = CreateSection();
			subjectSection.Children.Add(CreateItem("Country", "country"));
			subjectSection.Children.Add(CreateItem("Organization", "org"));
			subjectSection.Children.Add(CreateItem("Common Name", "name"));
			subjectSection.Children.Add(CreateItem("Email Address", "email"));
			subjectSection.Children.Add(CreateItem("UID", "certUid"));

			var issuerSection = CreateSection();
			issuerSection.Children.Add(CreateItem("Country", "iCountry"));
			issuerSection.Children.Add(CreateItem("Organization", "iOrg"));
			issuerSection.Children.Add(CreateItem("Organization Unit", "iOrgUnit"));
			issuerSection.Children.Add(CreateItem("Common Name", "iName"));

			var validitySection = CreateSection();
			validitySection.Children.Add(CreateItem("Valid From", "ValidFrom", "{0:MMM dd, yyyy}"));
			validitySection.Children.Add(CreateItem("Valid To", "ValidTo", "{0:MMM dd, yyyy}"));

			var root = new StackLayout
			{
				Margin = new Thickness(0, 0),
				Spacing = 0
			};
			root.Children.Add(CreateHeader("Subject Details"));
			root.Children.Add(subjectSection);
			root.Children.Add(CreateHeader("Issuer Details"));
			root.Children.Add(issuerSection);
			root.Children.Add(CreateHeader("Validity"));
			root.Children.Add(validitySection);

			Content = new ScrollView
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				Content = root
			};
		}
	}
}
