namespace JaldeMex.Installer.WindowsApi.WindowsApi
{

	public static partial class User32
	{
		#region Enumerations

		/// <summary>
		/// Represents the button selected in a message box.
		/// </summary>
		public enum MessageBoxResult : int
		{
			/// <summary>
			/// No value;  no value has been selected from message box
			/// </summary>
			None = 0,

			/// <summary>
			/// The OK button was selected.
			/// </summary>
			Ok = 1,
			/// <summary>
			/// The Cancel button was selected.
			/// </summary>
			Cancel = 2,
			/// <summary>
			/// The Abort button was selected.
			/// </summary>
			Abort = 3,
			/// <summary>
			/// The Retry button was selected.
			/// </summary>
			Retry = 4,
			/// <summary>
			/// The Ignore button was selected.
			/// </summary>
			Ignore = 5,
			/// <summary>
			/// The Yes button was selected.
			/// </summary>
			Yes = 6,
			/// <summary>
			/// The No button was selected.
			/// </summary>
			No = 7,
			/// <summary>
			/// The Close button was selected.
			/// </summary>
			Close = 8,
			/// <summary>
			/// The Help button was selected.
			/// </summary>
			Help = 9,
			/// <summary>
			/// The Try Again button was selected.
			/// </summary>
			TryAgain = 10,
			/// <summary>
			/// The Continue button was selected.
			/// </summary>
			Continue = 11,

			/// <summary>
			/// Message box timed out
			/// </summary>
			Timeout = 32000,

			/// <summary>
			/// No button was handled; as the result of an installer UI handler, the installer takes no action
			/// </summary>
			NoResult = 0,

			/// <summary>
			/// The message was ignored; as the result of an installer UI handler, the installer ignores it
			/// </summary>
			Ignored = -1
		}

		/// <summary>
		/// The type of message box to be displayed 
		/// </summary>
		/// <remarks>
		///   MB_HELP 0x00004000L
		/// 
		///   Displays a Help button on the message box. Choosing the
		///   Help button or pressing the F1 key generates a
		///   WM_HELP message to the owner. If the message box has no
		///   owner window, WM_HELP is sent to the active
		///   window when the user chooses the Help button.
		/// </remarks>
		public enum MessageBoxOptions : uint
		{
			#region The buttons energized

			/// <summary>
			/// The message box contains one push button: OK.
			/// </summary>
			Ok = 0x00000000,

			/// <summary>
			/// The message box contains two push buttons: OK and Cancel.
			/// </summary>
			OkCancel = 0x00000001,

			/// <summary>
			/// The message box contains three push buttons: Abort, Retry, and Ignore.
			/// </summary>
			AbortRetryIgnore = 0x00000002,

			/// <summary>
			/// The message box contains three push buttons: Yes, No, and Cancel.
			/// </summary>
			YesNoCancel = 0x00000003,

			/// <summary>
			/// The message box contains two push buttons: Yes and No.
			/// </summary>
			YesNo = 0x00000004,

			/// <summary>
			/// The message box contains two push buttons: Retry and Cancel.
			/// </summary>
			RetryCancel = 0x00000005,

			/// <summary>
			/// The message box contains three push buttons: Cancel,Try and Continue
			/// </summary>
			CancelTryContinue = 0x00000006,

			#endregion

			#region The icon shown

			/// <summary>
			///   Displays Red Circle icon
			/// </summary>
			IconHand = 16u, // 0x00000010

			/// <summary>
			///   [deprecated]
			///    Displays ?
			/// </summary>
			IconQuestion = 32u, // 0x00000020

			/// <summary>
			///   Displays Yellow exclamation icon  
			/// </summary>
			IconExclamation = 48u, // 0x00000030

			/// <summary>
			///   Displays blue Information icon
			/// </summary>
			IconAsterisk = 64u, // 0x00000040

			/// <summary>
			/// Icons form a field in 0xF0, above the buttons in 0x0F and below the default button
			/// in 0x300, so one of each ORs without overlap: OkCancel | IconWarning | DefButton2 =
			/// 0x131. IconExclamation (0x30) contains the bits of IconHand and IconQuestion, so
			/// test an icon by masking with 0xF0 and comparing, not with HasFlag. Members equal to
			/// 0 (Ok, DefButton1, ApplicationModal) always pass HasFlag.
			/// </summary>
			UserIcon = 128u, // 0x00000080
			/// <summary>
			/// Alias of IconExclamation (0x30); the two compare equal, and Enum.ToString may print
			/// either name.
			/// </summary>
			IconWarning = 48u, // 0x00000030
			/// <summary>
			/// Alias of IconHand (0x10).
			/// </summary>
			IconError = 16u, // 0x00000010
			/// <summary>
			/// Alias of IconAsterisk (0x40).
			/// </summary>
			IconInformation = 64u, // 0x00000040
			/// <summary>
			/// Third name for 0x10, with IconHand and IconError.
			/// </summary>
			IconStop = 16u,

			#endregion

			#region The Default button

			/// <summary>
			/// The first button is the default button.
			/// </summary>
			DefButton1 = 0x00000000,

			/// <summary>
			/// The second button is the default button.
			/// </summary>
			DefButton2 = 0x00000100,

			/// <summary>
			/// The third button is the default button.
			/// </summary>
			DefButton3 = 0x00000200,

			/// <summary>
			/// The fourth button is the default button.
			/// </summary>
			DefButton4 = 0x00000300,

			#endregion

			#region The Owner or Creator

			/// <summary>
			/// Message box is owned by to main calling application
			/// </summary>
			ApplicationModal = 0x00000000,

			/// <summary>
			/// Message box is system modal
			/// </summary>
			SystemModal = 0x00001000,

			/// <summary>
			///   Message box is task modal
			/// </summary>
			TaskModal = 0x00002000,

			#endregion

			#region Other options

			/// <summary>
			/// Adds a Help button to the message box.
			/// </summary>
			Help = 0x00004000,

			/// <summary>
			/// The message box does not take the focus.
			/// </summary>
			NoFocus = 0x00008000,

			/// <summary>
			/// The message box becomes the foreground window.
			/// </summary>
			SetForeground = 0x00010000,

			/// <summary>
			/// The message box is shown on the default desktop only.
			/// </summary>
			DefaultDesktopOnly = 0x00020000,

			/// <summary>
			/// The message box is created as a topmost window.
			/// </summary>
			Topmost = 0x00040000,

			/// <summary>
			/// The text is right-justified.
			/// </summary>
			Right = 0x00080000,

			/// <summary>
			/// The text is displayed with right-to-left reading order.
			/// </summary>
			RtlReading = 0x00100000

			#endregion

		}
		#endregion
	}
}
