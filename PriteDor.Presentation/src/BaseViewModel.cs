using System.ComponentModel;

namespace PriteDor
{
	/// <summary>
	/// Base for list items and request models: raises PropertyChanged so bound views refresh.
	/// Kept in the root namespace so PriteDor.Model and PriteDor.Presentation.Model reach it by name.
	/// </summary>
	public class BaseViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
