/*
 * Serializable integer user ID with value equality, so instances holding the same Value are equal
 * and hash alike; AsString gives the decimal form used in save file names.
 */
using System;
using Branevia.HorizonChase.Input.Model;

namespace Branevia.HorizonChase.Input.Platform.Pc
{
	[Serializable]
	public class PcUserId : IUserId
	{
		public int Value;

		public PcUserId(int value)
		{
			Value = value;
		}

		public PcUserId()
		{
		}

		public string AsString
		{
			get { return Value.ToString(); }
		}

		public override bool Equals(object obj)
		{
			var other = obj as PcUserId;
			return other != null && Value == other.Value;
		}

		public override int GetHashCode()
		{
			return -1937169414 + Value.GetHashCode();
		}
	}
}
