/*
 * Turns off warning 1591, which reports public members without XML comments, for every Resource
 * declaration up to the restore at the end. Layout.Tabbar and Layout.Toolbar are const, so their
 * values are copied into each caller at compile time, and a caller must be rebuilt to see a
 * changed id.
 */
#pragma warning disable 1591

namespace PriteDor.Droid
{
	// The declarations that Resource.designer.cs fills in, and the layout ids MainActivity names
	// (Resources/layout/Tabbar.xml and Toolbar.xml).
	public partial class Resource
	{
		public partial class Layout
		{
			// aapt resource value: 0x7F0B0000
			public const int Tabbar = 2131427328;
			// aapt resource value: 0x7F0B0001
			public const int Toolbar = 2131427329;
		}

		public partial class Styleable
		{
			/// <summary>
			/// One declaration names every styleable array as a static int[] field with no
			/// initializer, so each holds null until something assigns it.
			/// </summary>
			public static int[] ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode,
				ActivityChooserView, AlertDialog, AnimatedStateListDrawableCompat,
				AnimatedStateListDrawableItem, AnimatedStateListDrawableTransition, AppBarLayout,
				AppBarLayoutStates, AppBarLayout_Layout, AppCompatImageView, AppCompatSeekBar,
				AppCompatTextHelper, AppCompatTextView, AppCompatTheme, BottomAppBar,
				BottomNavigationView, BottomSheetBehavior_Layout, ButtonBarLayout, CardView, Chip,
				ChipGroup, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem,
				CompoundButton, CoordinatorLayout, CoordinatorLayout_Layout, DesignTheme,
				DrawerArrowToggle, FloatingActionButton, FloatingActionButton_Behavior_Layout,
				FlowLayout, FontFamily, FontFamilyFont, ForegroundLinearLayout, GradientColor,
				GradientColorItem, LinearLayoutCompat, LinearLayoutCompat_Layout, ListPopupWindow,
				LoadingImageView, MaterialButton, MaterialCardView, MaterialComponentsTheme, MenuGroup,
				MenuItem, MenuView, NavigationView, PopupWindow, PopupWindowBackgroundState,
				RecycleListView, RecyclerView, ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout,
				SearchView, SignInButton, Snackbar, SnackbarLayout, Spinner, StateListDrawable,
				StateListDrawableItem, SwitchCompat, TabItem, TabLayout, TextAppearance, TextInputLayout,
				ThemeEnforcement, Toolbar, View, ViewBackgroundHelper, ViewStubCompat;
		}
	}
}
#pragma warning restore 1591
