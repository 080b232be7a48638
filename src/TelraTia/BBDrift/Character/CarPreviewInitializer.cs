using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    public class CarPreviewInitializer : MonoBehaviour
    {
        [SerializeField]
        private CharacterPreviewFiringComponent m_FiringComponent;

        [SerializeField]
        private Transform m_LeftCanon;

        [SerializeField]
        private Transform m_RightCanon;

        [SerializeField]
        private float m_BulletSpeed = 40.0f;

        private const float UI_SCALE = 0.02f;     // Default scaling used to convert firing anchor positions to the preview's scale
        private const float BULLET_SPEED_SCALE = 0.5f;

        private CarContext m_CarContext;

        private void FixedUpdate()
        {
            m_FiringComponent.FixedUpdateFiringComponent(Time.deltaTime);
        }

        public void Initialize(CarContext carContext, PlayerCarsDataManager.CarStats carStats)
        {
            m_CarContext = carContext;

            m_CarContext.m_EnableAudioInContext = false;

            // Convert car stats data with blaster damage per second and the rate of fire to create per second projectile damage 
            BaseFiringComponent.FiringData fd = new BaseFiringComponent.FiringData();
            fd.ProjectilePrefab = m_CarContext.CurrentCharacterData.ProjectilePrefabPath;
            fd.Cooldown = 1.0f / m_CarContext.CurrentCharacterData.m_ProjectilesPerSeconds;
            float rate = m_CarContext.CurrentCharacterData.m_ProjectilesPerSeconds;
            float damagePerSecond = carStats.WeaponData.BlasterDPS;
            fd.Damage = damagePerSecond / rate;
            fd.MaxLifetime = 3.0f;
            fd.Rows = 1;
            fd.Speed = m_BulletSpeed * BULLET_SPEED_SCALE;

            // Set spawn location, with adjusted scaling for the preview
            m_LeftCanon.localPosition = m_CarContext.CurrentCharacterData.m_LeftFiringAnchor * (carContext.AnimatedVisualParent.lossyScale.x / UI_SCALE);
            m_RightCanon.localPosition = m_CarContext.CurrentCharacterData.m_RightFiringAnchor * (carContext.AnimatedVisualParent.lossyScale.x / UI_SCALE);


            m_FiringComponent.Init(fd);

            m_FiringComponent.AlternateBetweenFiringPositions = m_CarContext.CurrentCharacterData.m_AlternateBetweenFiringPositions;

            m_FiringComponent.FiringLocations.Clear();
            // Separate into two bools so a character can have a specific set of guns if needed
            if (m_CarContext.CurrentCharacterData.m_LeftGunEnabled)
            {
                m_FiringComponent.FiringLocations.Add(m_LeftCanon);
            }
            if (m_CarContext.CurrentCharacterData.m_RightGunEnabled)
            {
                m_FiringComponent.FiringLocations.Add(m_RightCanon);
            }
        }
    }
}
