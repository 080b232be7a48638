/*
 * Forwards 2D trigger enter and stay events on this object to assignable callbacks, so another
 * component can handle its hits; unassigned callbacks are skipped.
 */
using System;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class LaserCollider : MonoBehaviour
    {
        public Action<Collider2D> TriggerEnter { get; set; }

        protected void OnTriggerEnter2D(Collider2D other)
        {
            if(TriggerEnter != null)
            {
                TriggerEnter(other);
            }
        }

        public Action<Collider2D> TriggerStay { get; set; }

        protected void OnTriggerStay2D(Collider2D other)
        {
            if(TriggerStay != null)
            {
                TriggerStay(other);
            }
        }
    }
}
