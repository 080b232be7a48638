/*
 * Turns each firing component toward where the player car will be when a shot arrives, based on
 * the car's vertical speed and the projectile speed. Aim snaps instantly on init and on becoming
 * visible, turns gradually each physics step, and stops once PlayerPassedAndStopShooting is set.
 */
using UnityEngine;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.GameScene
{
    public class PlayerAimingTurret : StraightShootingTurret
    {
        private const float AIM_SPEED = 2f;

        public override void Init()
        {
            // Aim is set before the base Init runs, so the turret starts pointed at the player.
            AimAtPlayer(true);
            base.Init();
        }

        protected override void BecameVisible()
        {
            AimAtPlayer(true);
            base.BecameVisible();
        }

        public override void OnPhysicsUpdate()
        {
            if (!PlayerPassedAndStopShooting)
            {
                AimAtPlayer();
            }

            base.OnPhysicsUpdate();
        }

        private void AimAtPlayer(bool isInstant = false)
        {
            for (int i = 0; i != m_FiringComponents.Length; i++)
            {
                Vector2 interceptionPoint = CarUtilities.CalculateInterception(transform.position, m_FiringComponents[i].Speed, m_GameEntity.PlayerCar.transform.position, 
                    new Vector2(0, m_GameEntity.PlayerCar.VerticalSpeed));

                Vector3 lookDirection = Vector3.up;

                if (isInstant)
                {
                    lookDirection = interceptionPoint - (Vector2)transform.position;
                }
                else
                {
                    // Smooth turn: each step covers AIM_SPEED * deltaTime of the remaining gap,
                    // about 0.033 at 60 frames per second.
                    lookDirection = Vector3.Lerp(m_FiringComponents[i].transform.up, interceptionPoint - (Vector2)transform.position, AIM_SPEED * Time.deltaTime);
                }
                
                m_FiringComponents[i].transform.up = lookDirection;

                if (m_VisualLoader != null && m_VisualLoader.RotatingAnchor != null)
                {
                    // The visual anchor copies the same direction so the visual matches the firing
                    // component.
                    m_VisualLoader.RotatingAnchor.up = lookDirection;
                }
            }
        }
    }
}
