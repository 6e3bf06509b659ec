// Stand-in for InControl's Key, KeyInfo and KeyCombo (InControl library); keys are read from UnityEngine.Input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace InControl
{
	/// <summary>Keyboard keys in the library's order (modifiers 1-12, then Escape, F1-F12, digits, letters, punctuation, navigation, numpad, F13-F15).</summary>
	public enum Key
	{
		None, Shift, Alt, Command, Control, LeftShift, LeftAlt, LeftCommand, LeftControl, RightShift, RightAlt, RightCommand, RightControl,
		Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Backquote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote, Return, Comma, Period, Slash, Space,
		Insert, Delete, Home, End, PageUp, PageDown, LeftArrow, UpArrow, RightArrow, DownArrow,
		Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9, Numlock, PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod,
		Clear, PadEquals, F13, F14, F15, AltGr, CapsLock,
		ExclamationMark, Tilde, At, Hash, Dollar, Percent, Caret, Ampersand, Asterisk, LeftParen, RightParen, Underscore, Plus,
		LeftBrace, RightBrace, Pipe, Colon, DoubleQuote, LessThan, GreaterThan, Question
	}

	/// <summary>One entry per Key (KeyList is indexed by (int)key) with the engine key codes that press it.</summary>
	public struct KeyInfo
	{
		public static readonly KeyInfo[] KeyList = ((Key[])Enum.GetValues(typeof(Key))).Select(k => new KeyInfo(k)).ToArray();

		readonly KeyCode[] keyCodes;

		KeyInfo(Key key)
		{
			keyCodes = CodeNames(key).Select(n => Enum.TryParse(n, out KeyCode c) ? c : KeyCode.None).Where(c => c != KeyCode.None).ToArray();
		}

		static string[] CodeNames(Key key)
		{
			var n = key.ToString();
			switch (key)
			{
				case Key.None: return new string[0];
				case Key.Shift: case Key.Alt: case Key.Command: case Key.Control: return new[] { "Left" + n, "Right" + n };
				case Key.Backquote: return new[] { "BackQuote" };
				case Key.ExclamationMark: return new[] { "Exclaim" };
				case Key.LessThan: return new[] { "Less" };
				case Key.GreaterThan: return new[] { "Greater" };
				case Key.LeftBrace: return new[] { "LeftCurlyBracket" };
				case Key.RightBrace: return new[] { "RightCurlyBracket" };
			}
			if (n.Length == 4 && n.StartsWith("Key")) return new[] { "Alpha" + n[3] };
			return new[] { n.StartsWith("Pad") ? "Keypad" + n.Substring(3) : n };
		}

		public bool IsPressed => keyCodes.Any(UnityEngine.Input.GetKey);
		public bool WasPressed => keyCodes.Any(UnityEngine.Input.GetKeyDown);
	}

	/// <summary>Up to eight keys that must all be held, packed one byte per key.</summary>
	public struct KeyCombo
	{
		int includeSize;
		ulong includeData;

		public KeyCombo(params Key[] keys) : this()
		{
			foreach (var key in keys) AddInclude(key);
		}

		public int IncludeCount => includeSize;

		public void AddInclude(Key key)
		{
			if (includeSize == 8 || Contains(key)) return;
			includeData |= (ulong)(byte)key << (includeSize++ * 8);
		}

		public Key GetInclude(int index)
		{
			if (index < 0 || index >= includeSize) throw new IndexOutOfRangeException("Index " + index + " is out of the range 0.." + includeSize);
			return (Key)(byte)(includeData >> (index * 8));
		}

		public bool Contains(Key key)
		{
			for (var i = 0; i < includeSize; i++) if (GetInclude(i) == key) return true;
			return false;
		}

		public bool IsPressed
		{
			get
			{
				if (includeSize == 0) return false;
				for (var i = 0; i < includeSize; i++) if (!KeyInfo.KeyList[(int)GetInclude(i)].IsPressed) return false;
				return true;
			}
		}

		/// <summary>The key held now: a left/right modifier if modifiersAsKeys, else the generic modifiers held plus the first other key.</summary>
		public static KeyCombo Detect(bool modifiersAsKeys)
		{
			var combo = new KeyCombo();
			var list = KeyInfo.KeyList;
			if (modifiersAsKeys)
			{
				for (var i = (int)Key.LeftShift; i <= (int)Key.RightControl; i++)
					if (list[i].IsPressed) { combo.AddInclude((Key)i); return combo; }
			}
			else
			{
				for (var i = (int)Key.Shift; i <= (int)Key.Control; i++)
					if (list[i].IsPressed) combo.AddInclude((Key)i);
			}
			for (var i = (int)Key.Escape; i < list.Length; i++)
				if (list[i].IsPressed) { combo.AddInclude((Key)i); return combo; }
			return new KeyCombo();
		}

		internal void Save(BinaryWriter writer) { writer.Write(includeSize); writer.Write(includeData); }
		internal void Load(BinaryReader reader) { includeSize = reader.ReadInt32(); includeData = reader.ReadUInt64(); }

		public static bool operator ==(KeyCombo a, KeyCombo b) => a.includeSize == b.includeSize && a.includeData == b.includeData;
		public static bool operator !=(KeyCombo a, KeyCombo b) => !(a == b);
		public override bool Equals(object obj) => obj is KeyCombo other && this == other;
		public override int GetHashCode() => includeData.GetHashCode() ^ includeSize;
	}
}
