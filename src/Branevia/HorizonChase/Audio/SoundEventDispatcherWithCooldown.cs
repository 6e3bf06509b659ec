/*
 * Drops repeat plays of a sound group for a cooldown shared by all instances. The first play of a
 * group is recorded with that instance's CooldownTimePerGroup, and later plays of the group return
 * early until Update counts the entry below zero. The list and frame marker are static, so
 * whichever instance updates first in a frame ticks every entry once, and cooldowns advance only
 * while some instance is updating.
 */
using System.Collections.Generic;
using Branevia.Sound.Components;
using UnityEngine;

namespace Branevia.HorizonChase.Audio
{
    public class SoundEventDispatcherWithCooldown : SoundEventDispatcher
    {
        public float CooldownTimePerGroup = 0.3f;

        private static readonly List<CooldownDataItem> _cooldownData = new List<CooldownDataItem>();

        private static int _lastUpdateFrame = -1;

        private bool CheckCooldown (string groupName) {
            for (int i = 0; i < _cooldownData.Count; i++) {
                if (_cooldownData[i].GroupName == groupName) {
                    return false;
                }
            }

            _cooldownData.Add(new CooldownDataItem () {
                GroupName = groupName,
                CooldownTime = CooldownTimePerGroup
            });

            return true;
        }

        private void Update () {
            if (Time.frameCount == _lastUpdateFrame) {
                return;
            }
            _lastUpdateFrame = Time.frameCount;

            // Unscaled delta keeps cooldowns running while Time.timeScale is 0 or reduced.
            float deltaTime = Time.unscaledDeltaTime;
            for (int i = 0; i < _cooldownData.Count; i++) {
                CooldownDataItem data = _cooldownData[i];

                data.CooldownTime -= deltaTime;
                if (data.CooldownTime < 0) {
                    // i-- makes the loop revisit this index, which now holds the next entry.
                    _cooldownData.RemoveAt(i--);
                    continue;
                }

                // The item is a struct copy, so the decremented time must be written back.
                _cooldownData[i] = data;
            }
        }

        #region Sound Players

        public override void PlaySound2D(string groupName) {
            if (!CheckCooldown(groupName)) {
                return;
            }

            base.PlaySound2D(groupName);
        }

        public override void PlaySound3D(string groupName) {
            if (!CheckCooldown(groupName)) {
                return;
            }

            base.PlaySound3D(groupName);
        }

        public override void PlaySound3DAttached(string groupName) {
            if (!CheckCooldown(groupName)) {
                return;
            }

            base.PlaySound3DAttached(groupName);
        }

        #endregion

        private struct CooldownDataItem
        {
            public string GroupName;
            public float CooldownTime;
        }
    }
}
