/*
 * Defines a closed set of named car animation identifiers and a small struct describing one
 * animation to play. Each ECarAnimation is built only by its private constructor, which takes the
 * next number from a shared static counter and appends itself to a static registry. As a result,
 * every instance's Value equals its index in that registry. Equality, hashing and the == and !=
 * operators all compare Value alone, and GetValues and FromValue read the registry back.
 * CarAnimationInfo is a separate immutable struct that pairs an animation name with a layer and a
 * blend weight.
 */
using System;
using System.Collections.Generic;

public class ECarAnimation : IEquatable<ECarAnimation>
    {
        // Declared before the instances: static initializers run in text order, and each instance adds itself to the list.
        private static int m_sIndex = 0;
        private static List<ECarAnimation> m_sList = new List<ECarAnimation>();

        /// <summary>
        /// Values run in declaration order from 0 to 17: CollisionBack is 0, CollisionFront is 1,
        /// and StartFail, the eighteenth, is 17.
        /// </summary>
        public static ECarAnimation CollisionBack = new ECarAnimation("CollisionBack");
        public static ECarAnimation CollisionFront = new ECarAnimation("CollisionFront");
        public static ECarAnimation CollisionLeft = new ECarAnimation("CollisionLeft");
        public static ECarAnimation CollisionRight = new ECarAnimation("CollisionRight");
		public static ECarAnimation DriftStartLeft = new ECarAnimation("DriftStartLeft");
        public static ECarAnimation DriftStartRight = new ECarAnimation("DriftStartRight");
        public static ECarAnimation SelectCar = new ECarAnimation("SelectCar");
        public static ECarAnimation ShakeMedium = new ECarAnimation("ShakeMedium");
        public static ECarAnimation ShakeStrong = new ECarAnimation("ShakeStrong");
        public static ECarAnimation ShakeWeak = new ECarAnimation("ShakeWeak");
		public static ECarAnimation PropStrongLeft = new ECarAnimation("PropStrongLeft");
		public static ECarAnimation PropStrongRight = new ECarAnimation("PropStrongRight");
		public static ECarAnimation PropMediumLeft = new ECarAnimation("PropMediumLeft");
		public static ECarAnimation PropMediumRight = new ECarAnimation("PropMediumRight");
		public static ECarAnimation PropWeakLeft = new ECarAnimation("PropWeakLeft");
		public static ECarAnimation PropWeakRight = new ECarAnimation("PropWeakRight");
		public static ECarAnimation Idle = new ECarAnimation("Idle");
		public static ECarAnimation StartFail = new ECarAnimation("StartFail");


		public string Name;

        /// <summary>
        /// The constructor is private, so the eighteen static fields are the only instances and the
        /// registry never grows after static initialization.
        /// </summary>
        private ECarAnimation(string name)
        {
            // The post-increment hands out the current counter value and then advances it, so
            // Value matches the list index that the next line fills.
            Value = m_sIndex++;
            m_sList.Add(this);
            Name = name;
        }

		public int Value
		{
			get; private set;
		}

        /// <summary>
        /// Hashing uses Value so that it stays consistent with Equals, which also compares only
        /// Value.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object p_other)
        {
            // Any null or non-ECarAnimation argument is unequal; anything else is forwarded to the
            // typed overload.
            if (p_other == null || !(p_other is ECarAnimation))
            {
                return false;
            }

            return Equals((ECarAnimation)p_other);
        }

        public bool Equals(ECarAnimation p_other)
        {
            if (object.ReferenceEquals(this, p_other))
            {
                return true;
            }

            // Reached only when the references differ, so a null argument returns false here
            // instead of dereferencing p_other below.
            if (object.Equals(this, null) || object.Equals(p_other, null))
            {
                return false;
            }

            return Value == p_other.Value;
        }

        public static bool operator ==(ECarAnimation p_one, ECarAnimation p_other)
        {
            // object.Equals returns true for two nulls and false for one null; otherwise it calls
            // the overridden Equals, so the operators never throw on null operands.
            return object.Equals(p_one, p_other);
        }

        public static bool operator !=(ECarAnimation p_one, ECarAnimation p_other)
        {
            return !object.Equals(p_one, p_other);
        }

        public static ECarAnimation[] GetValues()
        {
            // ToArray returns a new array, so callers can reorder or overwrite their copy without
            // touching the registry.
            return m_sList.ToArray();
        }

        public ECarAnimation FromValue(int value)
        {
            // Valid input is 0 to Count minus one; with eighteen entries, 17 returns StartFail and
            // 18 or -1 throws.
            if (value < 0 || value >= m_sList.Count)
            {
                throw new IndexOutOfRangeException("value");
            }
            return m_sList[value];
        }
    }

    public struct CarAnimationInfo
	{
		/// <summary>
		/// Chaining to this() zero-initializes the struct so its auto-property backing fields are
		/// assigned before the setters run; callers may omit the layer and weight to get 0 and 1.0.
		/// </summary>
		public CarAnimationInfo(string p_animationName, int p_layer = 0, float p_weight = 1.0f) : this()
		{
			AnimationName = p_animationName;
			Weight = p_weight;
			Layer = p_layer;
		}

		public string AnimationName
		{
			get;
			private set;
		}

		public int Layer
		{
			get;
			private set;
		}

		public float Weight
		{
			get;
			private set;
		}
	}
