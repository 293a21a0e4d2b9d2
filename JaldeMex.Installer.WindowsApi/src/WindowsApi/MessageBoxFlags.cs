/*
 * Decodes a raw message-box option value into one read-only boolean per named option while keeping
 * the raw value for conversion back. Conversions from MessageBoxOptions, uint or int build the
 * struct through the private constructor, which splits the value into bit groups and compares each
 * group with the enum members; the implicit conversions return the stored value unchanged.
 */
using static JaldeMex.Installer.WindowsApi.WindowsApi.User32;

namespace JaldeMex.Installer.WindowsApi.WindowsApi;

public static partial class User32
{
	/// <summary>
	/// The type of message box to be displayed 
	/// </summary>
	public struct MessageBoxFlags
	{
		#region Private Members

		/// <summary>
		/// Raw value every conversion operator returns; the booleans below are derived from it only
		/// once, in the constructor.
		/// </summary>
		private readonly MessageBoxOptions _mMessageBoxFlags;

		#endregion

		#region Message Box Options

		/// <summary>
		/// Zero-valued members share a group, so a value of 0 sets Ok, DefButton1 and
		/// ApplicationModal together; default(MessageBoxFlags) skips the constructor and leaves
		/// every boolean false.
		/// </summary>
		public readonly bool Ok;
		public readonly bool OkCancel;
		public readonly bool AbortRetryIgnore;
		public readonly bool YesNoCancel;
		public readonly bool YesNo;
		public readonly bool RetryCancel;
		public readonly bool CancelTryContinue;
		public readonly bool IconHand;
		public readonly bool IconQuestion;
		public readonly bool IconExclamation;
		public readonly bool IconAsterisk;
		public readonly bool UserIcon;
		public readonly bool IconWarning;
		public readonly bool IconError;
		public readonly bool IconInformation;
		public readonly bool IconStop;
		public readonly bool DefButton1;
		public readonly bool DefButton2;
		public readonly bool DefButton3;
		public readonly bool DefButton4;
		public readonly bool ApplicationModal;
		public readonly bool SystemModal;
		public readonly bool TaskModal;
		public readonly bool Help;
		public readonly bool NoFocus;
		public readonly bool SetForeground;
		public readonly bool DefaultDesktopOnly;
		public readonly bool Topmost;
		public readonly bool Right;
		public readonly bool RtlReading;

		#endregion

		private MessageBoxFlags(MessageBoxOptions flags)
		{
			_mMessageBoxFlags = flags;

			// Each mask isolates one group of mutually exclusive options, so equality tests select
			// one member per group; for 0x124, this gives 0x4, 0x20 and 0x100.
			var highNibble = (uint)flags & (uint)0x0000000F;
			var lowNibble = (uint)flags & (uint)0x000000F0;
			var nibble3 = (uint)flags & (uint)0x00000F00;
			// Only two bits, because the modality values are 0, 0x1000 and 0x2000.
			var nibble4 = (uint)flags & (uint)0x00003000;
			// Single-bit masks: each boolean from here on is true exactly when its bit is set.
			var nibble5 = (uint)flags & (uint)0x00004000;
			var nibble6 = (uint)flags & (uint)0x00008000;
			var nibble7 = (uint)flags & (uint)0x00010000;
			var nibble8 = (uint)flags & (uint)0x00020000;
			var nibble9 = (uint)flags & (uint)0x00040000;
			var nibble10 = (uint)flags & (uint)0x00080000;
			var nibble11 = (uint)flags & (uint)0x00100000;

			// Tracing 0x124: 0x4 makes YesNo true and every other button flag false.
			Ok = highNibble == (uint)MessageBoxOptions.Ok;
			OkCancel = highNibble == (uint)MessageBoxOptions.OkCancel;
			AbortRetryIgnore = highNibble == (uint)MessageBoxOptions.AbortRetryIgnore;
			YesNoCancel = highNibble == (uint)MessageBoxOptions.YesNoCancel;
			YesNo = highNibble == (uint)MessageBoxOptions.YesNo;
			RetryCancel = highNibble == (uint)MessageBoxOptions.RetryCancel;
			CancelTryContinue = highNibble == (uint)MessageBoxOptions.CancelTryContinue;

			// Aliased enum values match together: 0x10 sets IconHand, IconError and IconStop, and
			// 0x30 sets IconExclamation and IconWarning.
			IconHand = lowNibble == (uint)MessageBoxOptions.IconHand;
			IconQuestion = lowNibble == (uint)MessageBoxOptions.IconQuestion;
			IconExclamation = lowNibble == (uint)MessageBoxOptions.IconExclamation;
			IconAsterisk = lowNibble == (uint)MessageBoxOptions.IconAsterisk;
			UserIcon = lowNibble == (uint)MessageBoxOptions.UserIcon;
			IconWarning = lowNibble == (uint)MessageBoxOptions.IconWarning;
			IconError = lowNibble == (uint)MessageBoxOptions.IconError;
			IconInformation = lowNibble == (uint)MessageBoxOptions.IconInformation;
			IconStop = lowNibble == (uint)MessageBoxOptions.IconStop;

			// Tracing 0x124: 0x100 selects DefButton2.
			DefButton1 = nibble3 == (uint)MessageBoxOptions.DefButton1;
			DefButton2 = nibble3 == (uint)MessageBoxOptions.DefButton2;
			DefButton3 = nibble3 == (uint)MessageBoxOptions.DefButton3;
			DefButton4 = nibble3 == (uint)MessageBoxOptions.DefButton4;

			ApplicationModal = nibble4 == (uint)MessageBoxOptions.ApplicationModal;
			SystemModal = nibble4 == (uint)MessageBoxOptions.SystemModal;
			TaskModal = nibble4 == (uint)MessageBoxOptions.TaskModal;

			Help = nibble5 == (uint)MessageBoxOptions.Help;
			NoFocus = nibble6 == (uint)MessageBoxOptions.NoFocus;
			SetForeground = nibble7 == (uint)MessageBoxOptions.SetForeground;
			DefaultDesktopOnly = nibble8 == (uint)MessageBoxOptions.DefaultDesktopOnly;
			Topmost = nibble9 == (uint)MessageBoxOptions.Topmost;
			Right = nibble10 == (uint)MessageBoxOptions.Right;
			RtlReading = nibble11 == (uint)MessageBoxOptions.RtlReading;
		}

		/// <summary>
		/// Round-trips losslessly, because bits outside every mask are kept in the stored value.
		/// </summary>
		public static implicit operator MessageBoxOptions(User32.MessageBoxFlags flags)
		{
			return flags._mMessageBoxFlags;
		}

		public static explicit operator User32.MessageBoxFlags(MessageBoxOptions flags)
		{
			return new MessageBoxFlags(flags);
		}

		public static implicit operator uint(User32.MessageBoxFlags flags)
		{
			return (uint)flags._mMessageBoxFlags;
		}

		public static explicit operator User32.MessageBoxFlags(uint flags)
		{
			return new MessageBoxFlags((MessageBoxOptions)flags);
		}

		public static implicit operator int(User32.MessageBoxFlags flags)
		{
			return (int)(uint)flags._mMessageBoxFlags;
		}

		/// <summary>
		/// Casting through uint keeps the bit pattern, so a negative int such as -1 becomes
		/// 0xFFFFFFFF; its low group 0xF then matches no button option.
		/// </summary>
		public static explicit operator User32.MessageBoxFlags(int flags)
		{
			return new MessageBoxFlags((MessageBoxOptions)(uint)flags);
		}
	}
}
