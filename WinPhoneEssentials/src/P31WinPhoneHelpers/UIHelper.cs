using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using UnityPlayer;


namespace P31WinPhoneHelpers
{
	/// <summary>
	/// Moves work between the phone's UI thread and the engine's app thread, and finds the game's
	/// page and the Grid in which Unity draws.
	/// </summary>
	public static class UIHelper
	{
		// Raised when the back key is pressed on the game's page. While anything listens, the
		// back navigation is cancelled so the listener can dismiss its own view instead.
		public static event Action onBackButtonPressedEvent
		{
			add { getGamePage(); _onBackButtonPressed += value; }
			remove { _onBackButtonPressed -= value; }
		}

		static Action _onBackButtonPressed;

		static PhoneApplicationPage _hookedPage;


		public static void runOnUiThread( Action action )
		{
			Deployment.Current.Dispatcher.BeginInvoke( action );
		}


		public static void runOnUnityThread( Action action )
		{
			UnityApp.BeginInvoke( () => action() );
		}


		public static Grid getUnityGrid()
		{
			var page = getGamePage();
			return page == null ? null : page.Content as Grid;
		}


		static PhoneApplicationPage getGamePage()
		{
			var frame = Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame;
			var page = frame == null ? null : frame.Content as PhoneApplicationPage;

			if( page != null && page != _hookedPage )
			{
				page.BackKeyPress += onBackKeyPress;
				_hookedPage = page;
			}

			return page;
		}


		static void onBackKeyPress( object sender, System.ComponentModel.CancelEventArgs e )
		{
			var handler = _onBackButtonPressed;
			if( handler != null )
			{
				e.Cancel = true;
				handler();
			}
		}
	}
}
