/*
 * Builds the token details page in code: a header with back and delete taps, a bound token summary
 * with approved and denied counters, two tab frames above a carousel, and a delete popup laid over
 * everything in an AbsoluteLayout. Of the popup's four panels, only the confirm panel starts
 * visible.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace PriteDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TokenDetails : ContentPage
    {
        Label lblApproved, lblDenied, lbInfoTitle, lbActTitle, LblWarningText, lbProgress;
        Frame frInfo, frAct;
        CarouselView carouselView;
        ContentView popUpWarningView;
        StackLayout pDelConfirm, pDelProgress, pDelSuccess, pDelErr;
        Button BtnDelete, BtnCancel;
        ActivityIndicator aiProgress;

        public TokenDetails ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// PopUpButtonStyle is added to Resources before the buttons look it up, so
        /// FindStaticResource can find it.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetDynamicResource(BackgroundColorProperty, "PageBg");

            var popUpButtonStyle = new Style(typeof(Button));
            popUpButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 20d });
            popUpButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10, 0, 0) });
            Resources.Add("PopUpButtonStyle", popUpButtonStyle);

            // Header with back and delete actions
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += OnBackTapped;
            var backLayout = new StackLayout { HorizontalOptions = LayoutOptions.Start };
            backLayout.GestureRecognizers.Add(backTap);
            backLayout.Children.Add(new Image
            {
                Margin = new Thickness(10, 20, 20, 10),
                HeightRequest = 26,
                WidthRequest = 26,
                HorizontalOptions = LayoutOptions.Start,
                Source = "ic_back"
            });

            var deleteTap = new TapGestureRecognizer();
            deleteTap.Tapped += OnDeleteTapped;
            var deleteLayout = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand };
            deleteLayout.GestureRecognizers.Add(deleteTap);
            deleteLayout.Children.Add(new Image
            {
                Margin = new Thickness(20, 20, 10, 10),
                HeightRequest = 26,
                WidthRequest = 26,
                HorizontalOptions = LayoutOptions.Start,
                Source = "ic_delete"
            });

            var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            headerLayout.Children.Add(backLayout);
            headerLayout.Children.Add(deleteLayout);

            // Token summary
            var avatarLayout = new StackLayout
            {
                HeightRequest = 90,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Start
            };
            avatarLayout.Children.Add(new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.FromHex("#E7E7E7"),
                CornerRadius = 27,
                HasShadow = false,
                HeightRequest = 54,
                WidthRequest = 54,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Content = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.FromHex("#C4C4C4"),
                    CornerRadius = 25,
                    HasShadow = false,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    IsClippedToBounds = true,
                    Content = new Image
                    {
                        Margin = new Thickness(11),
                        HeightRequest = 28,
                        WidthRequest = 28,
                        Source = "ic_account"
                    }
                }
            });

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var expiresCaption = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = "Expires on:"
            };
            expiresCaption.SetDynamicResource(Label.TextColorProperty, "LblTrans40");

            var expiresLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            expiresLabel.SetBinding(Label.TextProperty, new Binding("ValidTo", stringFormat: "{0:MMM dd, yyyy}"));
            expiresLabel.SetBinding(Label.TextColorProperty, "ValidityColor");

            var expiresLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            expiresLayout.Children.Add(expiresCaption);
            expiresLayout.Children.Add(expiresLabel);

            // Approved / denied counters
            var countsGrid = new Grid();
            countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var approvedLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(approvedLayout, 0);
            var approvedCaption = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "APPROVED"
            };
            approvedCaption.SetDynamicResource(Label.TextColorProperty, "LblTrans40");
            approvedLayout.Children.Add(approvedCaption);
            lblApproved = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("LblBoldStyle")
            };
            approvedLayout.Children.Add(lblApproved);
            countsGrid.Children.Add(approvedLayout);

            var separator = new StackLayout
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(separator, 1);
            separator.SetDynamicResource(BackgroundColorProperty, "LblTrans40");
            countsGrid.Children.Add(separator);

            var deniedLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(deniedLayout, 2);
            var deniedCaption = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "DENIED"
            };
            deniedCaption.SetDynamicResource(Label.TextColorProperty, "LblTrans40");
            deniedLayout.Children.Add(deniedCaption);
            lblDenied = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("LblBoldStyle")
            };
            deniedLayout.Children.Add(lblDenied);
            countsGrid.Children.Add(deniedLayout);

            var summaryLayout = new StackLayout { Margin = new Thickness(10, -10) };
            summaryLayout.Children.Add(avatarLayout);
            summaryLayout.Children.Add(nameLabel);
            summaryLayout.Children.Add(expiresLayout);
            summaryLayout.Children.Add(countsGrid);

            // Tabs
            var infoTap = new TapGestureRecognizer();
            infoTap.Tapped += OnInfoTapped;
            lbInfoTitle = new Label
            {
                CharacterSpacing = 0,
                FontSize = 12,
                Text = "INFORMATION",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            frInfo = new Frame
            {
                Margin = new Thickness(6, 0),
                Padding = new Thickness(15, 5),
                CornerRadius = 14,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Content = lbInfoTitle
            };
            frInfo.SetDynamicResource(BackgroundColorProperty, "MainColor");
            frInfo.GestureRecognizers.Add(infoTap);

            var activityTap = new TapGestureRecognizer();
            activityTap.Tapped += OnActivityTapped;
            lbActTitle = new Label
            {
                FontSize = 12,
                Text = "ACTIVITY",
                TextColor = Color.Black
            };
            frAct = new Frame
            {
                Padding = new Thickness(15, 5),
                CornerRadius = 14,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                Content = lbActTitle
            };
            frAct.SetDynamicResource(BackgroundColorProperty, "PageBg");
            frAct.GestureRecognizers.Add(activityTap);

            var tabsLayout = new StackLayout
            {
                Margin = new Thickness(10, 20, 0, 5),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            tabsLayout.Children.Add(frInfo);
            tabsLayout.Children.Add(frAct);

            carouselView = new CarouselView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                PeekAreaInsets = new Thickness(-1),
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            carouselView.PositionChanged += OnPositionChanged;

            var mainLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);
            mainLayout.Children.Add(headerLayout);
            mainLayout.Children.Add(summaryLayout);
            mainLayout.Children.Add(tabsLayout);
            mainLayout.Children.Add(carouselView);

            // Delete popup
            var warningIcon = new Image { HeightRequest = 25 };
            warningIcon.SetDynamicResource(Image.SourceProperty, "IcWarning");
            var popupTitleLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Horizontal
            };
            popupTitleLayout.Children.Add(warningIcon);
            popupTitleLayout.Children.Add(new Label { FontSize = 25, Text = "Delete token" });

            LblWarningText = new Label
            {
                FontSize = 18,
                Text = "You might not be able to login to your registered devices without the token.\nAre you sure you want to delete the token from this device?"
            };
            LblWarningText.SetDynamicResource(Label.TextColorProperty, "LblTrans40");

            BtnDelete = new Button
            {
                Style = (Style)FindStaticResource("PopUpButtonStyle"),
                Text = "Yes"
            };
            BtnDelete.SetDynamicResource(BackgroundColorProperty, "LblErr");
            BtnDelete.Clicked += OnDeleteConfirmed;

            BtnCancel = new Button
            {
                Style = (Style)FindStaticResource("PopUpButtonStyle"),
                Text = "Cancel"
            };
            BtnCancel.Clicked += OnClosePopup;

            pDelConfirm = new StackLayout { Orientation = StackOrientation.Vertical };
            pDelConfirm.Children.Add(LblWarningText);
            pDelConfirm.Children.Add(BtnDelete);
            pDelConfirm.Children.Add(BtnCancel);

            aiProgress = new ActivityIndicator
            {
                Margin = new Thickness(0, 0, 10, 0),
                HeightRequest = 30,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center
            };
            lbProgress = new Label
            {
                FontSize = 18,
                Text = "Please wait...",
                VerticalOptions = LayoutOptions.Center
            };
            lbProgress.SetDynamicResource(Label.TextColorProperty, "LblTrans40");

            pDelProgress = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal
            };
            pDelProgress.Children.Add(aiProgress);
            pDelProgress.Children.Add(lbProgress);

            var successLabel = new Label
            {
                FontSize = 18,
                Text = "Token has been successfully deleted form this device."
            };
            successLabel.SetDynamicResource(Label.TextColorProperty, "LblTrans40");
            var closeButton = new Button
            {
                Style = (Style)FindStaticResource("PopUpButtonStyle"),
                Text = "Close"
            };
            closeButton.SetDynamicResource(BackgroundColorProperty, "DalveTor");
            closeButton.Clicked += OnBackTapped;

            pDelSuccess = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical
            };
            pDelSuccess.Children.Add(successLabel);
            pDelSuccess.Children.Add(closeButton);

            var errorLabel = new Label
            {
                FontSize = 18,
                Text = "Unexpected error has occured while deleting the token.\nPlease contact your Administrator"
            };
            errorLabel.SetDynamicResource(Label.TextColorProperty, "LblTrans40");
            var okButton = new Button
            {
                Style = (Style)FindStaticResource("PopUpButtonStyle"),
                Text = "Ok"
            };
            okButton.SetDynamicResource(BackgroundColorProperty, "DalveTor");
            okButton.Clicked += OnClosePopup;

            pDelErr = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical
            };
            pDelErr.Children.Add(errorLabel);
            pDelErr.Children.Add(okButton);

            var popupContent = new StackLayout
            {
                Padding = new Thickness(25),
                Orientation = StackOrientation.Vertical
            };
            popupContent.Children.Add(popupTitleLayout);
            popupContent.Children.Add(pDelConfirm);
            popupContent.Children.Add(pDelProgress);
            popupContent.Children.Add(pDelSuccess);
            popupContent.Children.Add(pDelErr);

            var popupFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 10,
                IsClippedToBounds = true,
                Content = popupContent
            };
            popupFrame.SetDynamicResource(BackgroundColorProperty, "EntryBg");

            var popupLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            popupLayout.Children.Add(popupFrame);

            popUpWarningView = new ContentView
            {
                Padding = new Thickness(15, 0),
                BackgroundColor = Color.FromRgba(128, 128, 128, 204),
                IsVisible = false,
                Content = popupLayout
            };
            AbsoluteLayout.SetLayoutBounds(popUpWarningView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popUpWarningView, AbsoluteLayoutFlags.All);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainLayout);
            rootLayout.Children.Add(popUpWarningView);

            Content = rootLayout;
        }

        /// <summary>
        /// Each carousel item is a ready view (TokenInfo or ActivityInfo), shown as the content of
        /// its cell.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new ContentView();
            // Binding to "." makes the item itself the cell's content.
            cell.SetBinding(ContentView.ContentProperty, ".");
            return cell;
        }

        private object FindStaticResource(string key)
        {
            // Page resources win over application resources; a missing key returns null, giving a
            // null Style.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
