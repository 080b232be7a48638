/*
 * Drives a 2D car's motion in three calls per tick. FixedUpdateCarPhysics advances a velocity it
 * keeps itself, using an acceleration curve, drift friction and handling, then writes that
 * velocity to the Rigidbody2D. SetTargetAngle turns the transform toward the velocity direction
 * plus a steering angle and any impulse torque. LateFixedUpdateCarPhysics pushes the collider out
 * of walls. The base attributes come from SetAttributes and are adjusted by a priority-sorted list
 * of timed modifiers that ease in, hold and ease out on the Time.fixedTime clock. AddForce reads
 * m_Collider and m_TailOffset, so SetCollider must have run first, either from Awake or by an
 * explicit call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarPhysics : MonoBehaviour
{
    /// <summary>
    /// Base tuning values. The code reads each one only through the matching property below, which
    /// folds in the active modifiers.
    /// </summary>
    [Serializable]
    public struct sAttributes
    {
        public float MaxSpeed;
        public float DriftFriction;
        public float StartAcceleration;
        public float EndAcceleration;
        public float MaxTurnAngle;
        public float SteeringSpeed;
        public float Handling;
        
        public sAttributes(float maxSpeed,
                           float driftFriction,
                           float startAcceleration,
                           float endAcceleration,
                           float maxTurnAngle,
                           float steeringSpeed,
                           float handling)
        {
            MaxSpeed = maxSpeed;
            DriftFriction = driftFriction;
            StartAcceleration = startAcceleration;
            EndAcceleration = endAcceleration;
            MaxTurnAngle = maxTurnAngle;
            SteeringSpeed = steeringSpeed;
            Handling = handling;
        }
    }

    /// <summary>
    /// One attribute's adjustment. DELTA adds CurrentValue and MULTIPLIER multiplies by it, so the
    /// neutral value is 0 for DELTA and 1 for MULTIPLIER.
    /// </summary>
    [Serializable]
    public struct sModifierValue
    {
        public enum eModifierType
        {
            DELTA = 0,
            MULTIPLIER
        }
        public float EndValue;
        public float CurrentValue;
        public eModifierType Type;
        public float EaseInTime;
        public float EaseOutTime;

        public void InitializeCurrentValue()
        {
            // Starts at the neutral value, so a freshly started modifier has no effect until it
            // eases in.
            CurrentValue = Type == eModifierType.DELTA ? 0 : 1;
        }

        public void UpdateCurrentValue(float ratio, bool easeIn)
        {
            // Easing in lerps from neutral toward EndValue. Easing out lerps from the value left
            // by the previous call, so the release curve compounds instead of being linear. For a
            // MULTIPLIER with EndValue 2, a ratio of 0.5 gives 1.5, and a following ratio of 0.6
            // gives 1.2.
            float start = easeIn ? Type == eModifierType.DELTA ? 0 : 1 : CurrentValue;
            float end = easeIn ? EndValue : Type == eModifierType.DELTA ? 0 : 1;
            // Mathf.Lerp clamps ratio to [0,1], so an overshoot past the ease time lands exactly
            // on the end value.
            CurrentValue = Mathf.Lerp(start, end, ratio);
        }
    }

    /// <summary>
    /// A group of seven attribute modifiers that share one lifecycle: ATTACK (ease in), SUSTAIN
    /// (hold), RELEASE (ease out), ENDED (removed by UpdateModifiers).
    /// </summary>
    [Serializable]
    public class Modifiers
    {
        public enum eState
        {
            ATTACK,
            SUSTAIN,
            RELEASE,
            ENDED
        }

        public string ID;
        public int Priority;
        /// <summary>
        /// Not serialized. It defaults to ATTACK (0) until StartModifier or EndModifier sets it.
        /// </summary>
        private eState State;

        public sModifierValue MaxSpeedModifier;
        public sModifierValue DriftFrictionModifier;
        public sModifierValue StartAccelerationModifier;
        public sModifierValue EndAccelerationModifier;
        public sModifierValue MaxTurnAngleModifier;
        public sModifierValue SteeringSpeedModifier;
        public sModifierValue HandlingModifier;

        /// <summary>
        /// Fixed time at which the current phase began. UpdateModifier does nothing while it is
        /// negative.
        /// </summary>
        public float TransitionStartTime;

        public bool HasEnded
        {
            get { return State == eState.ENDED; }
        }

        public void StartModifier()
        {
            TransitionStartTime = Time.fixedTime;
            State = eState.ATTACK;

            MaxSpeedModifier.InitializeCurrentValue();
            DriftFrictionModifier.InitializeCurrentValue();
            StartAccelerationModifier.InitializeCurrentValue();
            EndAccelerationModifier.InitializeCurrentValue();
            MaxTurnAngleModifier.InitializeCurrentValue();
            SteeringSpeedModifier.InitializeCurrentValue();
            HandlingModifier.InitializeCurrentValue();
        }

        /// <summary>
        /// Can be called during ATTACK as well. The release then starts from the partially eased
        /// values.
        /// </summary>
        public void EndModifier()
        {
            TransitionStartTime = Time.fixedTime;
            State = eState.RELEASE;
        }

        /// <summary>
        /// Each value computes its own ratio from the elapsed time divided by its own ease time,
        /// and a zero ease time jumps straight to ratio 1. For example, a start at 10.0 with
        /// EaseInTime 0.5 gives ratio 0.5 at 10.25. The phase advances only when every value
        /// reaches ratio 1, so the longest ease time governs. SUSTAIN and ENDED leave all values
        /// untouched.
        /// </summary>
        public void UpdateModifier(float currentTime)
        {
            if (State == eState.ATTACK ||
                State == eState.RELEASE)
            {
                if (TransitionStartTime >= 0)
                {
                    bool hasEnded = true;
                    bool isEasingIn = State == eState.ATTACK;

                    float time = State == eState.ATTACK ? MaxSpeedModifier.EaseInTime : MaxSpeedModifier.EaseOutTime;
                    float ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    MaxSpeedModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    time = State == eState.ATTACK ? DriftFrictionModifier.EaseInTime : DriftFrictionModifier.EaseOutTime;
                    ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    DriftFrictionModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    time = State == eState.ATTACK ? StartAccelerationModifier.EaseInTime : StartAccelerationModifier.EaseOutTime;
                    ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    StartAccelerationModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    time = State == eState.ATTACK ? EndAccelerationModifier.EaseInTime : EndAccelerationModifier.EaseOutTime;
                    ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    EndAccelerationModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    time = State == eState.ATTACK ? MaxTurnAngleModifier.EaseInTime : MaxTurnAngleModifier.EaseOutTime;
                    ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    MaxTurnAngleModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    time = State == eState.ATTACK ? SteeringSpeedModifier.EaseInTime : SteeringSpeedModifier.EaseOutTime;
                    ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    SteeringSpeedModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    time = State == eState.ATTACK ? HandlingModifier.EaseInTime : HandlingModifier.EaseOutTime;
                    ratio = time == 0 ? 1 : (currentTime - TransitionStartTime) / time;
                    HandlingModifier.UpdateCurrentValue(ratio, isEasingIn);
                    hasEnded &= ratio >= 1;

                    if (hasEnded)
                    {
                        // ATTACK moves to SUSTAIN and RELEASE moves to ENDED, after which
                        // UpdateModifiers drops the group.
                        State = State == eState.ATTACK ? eState.SUSTAIN : eState.ENDED;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decay rates are applied as Pow(rate, deltaTime), so each is the fraction left after one
    /// second: 2% of the impulse force and 40% of the impulse torque.
    /// </summary>
    protected const float VELOCITY_IMPULSE_DECAY_RATE = 0.02f;
    protected const float TORQUE_IMPULSE_DECAY_RATE = 0.4f;
    protected const float MAX_TORQUE = 80;
    /// <summary>
    /// Threshold below which impulse force and torque snap to zero, so they do not linger as tiny
    /// values.
    /// </summary>
    protected const float MIN_IMPULSE_VALUE = 2;
    /// <summary>
    /// Speed at which steering reaches its full rate when drifting is off.
    /// </summary>
    protected const float MAX_STEERING_SPEED_VELOCITY = 1000;
    /// <summary>
    /// Distance the collider is pushed out along a wall normal before being cast back to contact.
    /// </summary>
    protected const float CORRECTION_DISTANCE = 200.0f;

    [SerializeField]
    protected Rigidbody2D m_RigidBody;

    [SerializeField]
    protected AnimationCurve m_DriftFrictionCurve;

    [SerializeField]
    protected AnimationCurve m_AccelerationCurve;

    [SerializeField]
    protected bool m_DoNotDrift;

    /// <summary>
    /// Velocity owned by this component and assigned to the rigidbody each tick. The shown code
    /// never reads m_RigidBody.velocity back.
    /// </summary>
    protected Vector2 m_Velocity;
    protected Vector2 m_ImpulseForce = Vector2.zero;
    protected float m_ImpulseTorque;
    protected sAttributes m_CurrentAttributes;

    protected Collider2D m_Collider;
    /// <summary>
    /// Kept sorted by ascending Priority. Order matters because DELTA and MULTIPLIER steps do not
    /// commute.
    /// </summary>
    protected List<Modifiers> m_CurrentModifiers = new List<Modifiers>();

    /// <summary>
    /// Top- and bottom-center points of the collider's upright bounds, in rigidbody local space,
    /// set by SetCollider.
    /// </summary>
    protected Vector3 m_FrontOffset, m_TailOffset;

    /// <summary>
    /// Reused hit buffer for CorrectCollider. Each Cast fills at most 10 entries.
    /// </summary>
    protected RaycastHit2D[] m_CorrectionHits = new RaycastHit2D[10];
    protected bool m_DoCorrection = true;

    public Vector2 Velocity
    {
        get { return m_Velocity; }
    }

    protected float m_LastFriction;
    public float LastFriction
    {
        get { return m_LastFriction; }
    }

    public bool DoCorrection
    {
        set {  m_DoCorrection = value; }
    }

    /// <summary>
    /// Folds modifiers in list order. With base 100, a DELTA of +20 then a MULTIPLIER of 1.5 give
    /// (100+20)*1.5 = 180; in the reverse order the result is 100*1.5+20 = 170.
    /// </summary>
    protected float MaxSpeed
    {
        get {
            float maxSpeed = m_CurrentAttributes.MaxSpeed;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].MaxSpeedModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    maxSpeed += m_CurrentModifiers[i].MaxSpeedModifier.CurrentValue;
                }
                else
                {
                    maxSpeed *= m_CurrentModifiers[i].MaxSpeedModifier.CurrentValue;
                }
            }

            return maxSpeed;
        }
    }

    /// <summary>
    /// Same fold as MaxSpeed, applied to the drift friction floor used in FixedUpdateCarPhysics.
    /// </summary>
    protected float DriftFriction
    {
        get
        {
            float friction = m_CurrentAttributes.DriftFriction;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].DriftFrictionModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    friction += m_CurrentModifiers[i].DriftFrictionModifier.CurrentValue;
                }
                else
                {
                    friction *= m_CurrentModifiers[i].DriftFrictionModifier.CurrentValue;
                }
            }

            return friction;
        }
    }

    /// <summary>
    /// Same fold, applied to the acceleration used at the low end of the acceleration curve.
    /// </summary>
    protected float StartAcceleration
    {
        get
        {
            float acceleration = m_CurrentAttributes.StartAcceleration;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].StartAccelerationModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    acceleration += m_CurrentModifiers[i].StartAccelerationModifier.CurrentValue;
                }
                else
                {
                    acceleration *= m_CurrentModifiers[i].StartAccelerationModifier.CurrentValue;
                }
            }

            return acceleration;
        }
    }

    /// <summary>
    /// Same fold, applied to the acceleration used at the high end of the acceleration curve.
    /// </summary>
    protected float EndAcceleration
    {
        get
        {
            float acceleration = m_CurrentAttributes.EndAcceleration;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].EndAccelerationModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    acceleration += m_CurrentModifiers[i].EndAccelerationModifier.CurrentValue;
                }
                else
                {
                    acceleration *= m_CurrentModifiers[i].EndAccelerationModifier.CurrentValue;
                }
            }

            return acceleration;
        }
    }

    /// <summary>
    /// Same fold, applied to the angle between velocity and facing at which the drift curve input
    /// reaches 1.
    /// </summary>
    protected float MaxTurnAngle
    {
        get
        {
            float maxTurnAngle = m_CurrentAttributes.MaxTurnAngle;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].MaxTurnAngleModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    maxTurnAngle += m_CurrentModifiers[i].MaxTurnAngleModifier.CurrentValue;
                }
                else
                {
                    maxTurnAngle *= m_CurrentModifiers[i].MaxTurnAngleModifier.CurrentValue;
                }
            }

            return maxTurnAngle;
        }
    }

    protected float SteeringSpeed
    {
        get
        {
            // The base is scaled by 60 before modifiers, so a DELTA adds in the scaled units that
            // RotateTowards uses per second. A base of 3 becomes 180.
            float steeringSpeed = m_CurrentAttributes.SteeringSpeed * 60;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].SteeringSpeedModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    steeringSpeed += m_CurrentModifiers[i].SteeringSpeedModifier.CurrentValue;
                }
                else
                {
                    steeringSpeed *= m_CurrentModifiers[i].SteeringSpeedModifier.CurrentValue;
                }
            }

            return steeringSpeed;
        }
    }

    /// <summary>
    /// Same fold. The result is used as a per-second rate at which the velocity direction slerps
    /// toward the facing.
    /// </summary>
    protected float Handling
    {
        get
        {
            float velocityMatch = m_CurrentAttributes.Handling;
            for (int i = 0; i < m_CurrentModifiers.Count; i++)
            {
                if (m_CurrentModifiers[i].HandlingModifier.Type == sModifierValue.eModifierType.DELTA)
                {
                    velocityMatch += m_CurrentModifiers[i].HandlingModifier.CurrentValue;
                }
                else
                {
                    velocityMatch *= m_CurrentModifiers[i].HandlingModifier.CurrentValue;
                }
            }

            return velocityMatch;
        }
    }

    protected void Awake()
    {
        // m_Collider has no SerializeField, so this normally searches this object and its
        // children. If none is found, the offsets stay zero until SetCollider is called.
        if (m_Collider == null)
        {
            m_Collider = GetComponentInChildren<Collider2D>();
            if (m_Collider != null)
            {
                SetCollider(m_Collider);
            }
        }
    }

    public void SetAttributes(sAttributes attributes)
    {
        m_CurrentAttributes = attributes;
    }

    /// <summary>
    /// Temporarily makes the collider upright so its world-space bounds line up with the car's
    /// axes; otherwise a rotated collider's box would be enlarged. It then takes the top and bottom
    /// centers into rigidbody local space and restores the previous rotation.
    /// </summary>
    public void SetCollider(Collider2D collider)
    {
        m_Collider = collider;

        Vector3 prevUp = m_Collider.transform.up;
        m_Collider.transform.up = Vector3.up;
        Bounds bounds = m_Collider.bounds;
        Vector3 topCenter = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
        Vector3 bottomCenter = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
        m_FrontOffset = m_RigidBody.transform.InverseTransformPoint(topCenter);
        m_TailOffset = m_RigidBody.transform.InverseTransformPoint(bottomCenter);
        m_Collider.transform.up = prevUp;
    }

    /// <summary>
    /// Adds the group, re-sorts it and resets it into ATTACK. List.Sort is unstable, so groups with
    /// equal Priority may swap order.
    /// </summary>
    public void StartModifier(Modifiers modifiers)
    {
        m_CurrentModifiers.Add(modifiers);
        m_CurrentModifiers.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        modifiers.StartModifier();
    }

    /// <summary>
    /// Only the first group with a matching ID is released. If there is no match, nothing happens.
    /// </summary>
    public void EndModifier(string id)
    {
        if (m_CurrentModifiers.Exists(x => x.ID.CompareTo(id) == 0))
        {
            m_CurrentModifiers.Find(x => x.ID.CompareTo(id) == 0).EndModifier();
        }
    }

    public void AddForce(Vector2 impulse, Vector2 contactPoint)
    {
        // Scales the impulse by one minus the cosine to the motion direction. The factor is 0 for
        // an impulse along the velocity, 1 for a perpendicular one or when the car is at rest
        // (zero normalized vector), and 2 for an opposing one. Each call replaces the previous
        // impulse.
        m_ImpulseForce = (1 - Vector2.Dot(impulse.normalized, m_Velocity.normalized)) * impulse;
        float deltaY = m_Collider.transform.InverseTransformPoint((Vector3)contactPoint).y;
        // The contact height relative to the tail gives a lever sign. A hit at the tail gives -1,
        // and a hit at a front offset of equal size gives +1.
        float torqueProportion = -(deltaY / m_TailOffset.y);
        Vector2 right = (Vector2)m_Collider.transform.right;
        float impulseRight = Vector2.Dot(impulse, right);
        // Raising to the 0.01 power leaves the result close to 1 for typical magnitudes, so this
        // mostly applies the sign of the sideways push. For example, 100 gives about 1.047.
        torqueProportion *= Mathf.Pow(Mathf.Abs(impulseRight), 0.01f) * Mathf.Sign(impulseRight);
        // Stored in degrees. SetTargetAngle adds it to the steering angle and decays it.
        m_ImpulseTorque = MAX_TORQUE * torqueProportion;
    }
    
    public void FixedUpdateCarPhysics(float deltaTime)
    {
        // Runs first so that every property read below reflects this tick's eased values.
        UpdateModifiers();

        if (m_DoNotDrift)
        {
            float maxSpeed = MaxSpeed;
            // Fraction of max speed, from 0 to 1, that picks the point on the acceleration curve.
            // For example, speed 50 of 200 gives 0.25, and the curve output then lerps between
            // start and end acceleration.
            float speedRatio = maxSpeed == 0 ? 0 : Mathf.Clamp01(Mathf.Min(m_Velocity.magnitude, maxSpeed) / maxSpeed);
            float accelerationRatio = m_AccelerationCurve.Evaluate(speedRatio);
            float acceleration = Mathf.Lerp(StartAcceleration, EndAcceleration, accelerationRatio);
            float forwardSpeed = m_Velocity.magnitude + (acceleration * deltaTime);
            forwardSpeed = Mathf.Min(forwardSpeed, MaxSpeed);
            // Without drift, the velocity is always aligned with the facing, so steering changes
            // direction instantly.
            m_Velocity = transform.up * forwardSpeed;
        }
        else
        {
            if (m_Velocity.magnitude == 0)
            {
                // Gives a stopped car a direction; otherwise normalized would be zero and
                // acceleration could never start motion.
                m_Velocity.y = 0.1f;
            }

            float maxSpeed = MaxSpeed;

            float speedRatio = maxSpeed == 0 ? 0 : Mathf.Clamp01(Mathf.Min(m_Velocity.magnitude, maxSpeed) / maxSpeed);
            float accelerationRatio = m_AccelerationCurve.Evaluate(speedRatio);

            float acceleration = Mathf.Lerp(StartAcceleration, EndAcceleration, accelerationRatio);
            m_Velocity += m_Velocity.normalized * acceleration * deltaTime;
            if (m_Velocity.magnitude > maxSpeed)
            {
                m_Velocity = m_Velocity.normalized * maxSpeed;
            }

            Vector2 forward = (Vector2)transform.up;
            float angleWithForward = Vector2.Angle(m_Velocity, forward);
            // The angle with the facing is 0 to 180 degrees. A 30 degree slip with MaxTurnAngle 60
            // gives 0.5 as the drift curve input.
            speedRatio = Mathf.Clamp01(angleWithForward / MaxTurnAngle);

            float driftRatio = m_DriftFrictionCurve.Evaluate(speedRatio);
            // Lerps from 1 (no loss) toward DriftFriction. Pow(friction, deltaTime) keeps the
            // per-second loss independent of tick rate; for example, 0.5^0.02 is about 0.986 per
            // 0.02 s tick.
            m_LastFriction = Mathf.Lerp(1, DriftFriction, driftRatio);
            m_Velocity *= Mathf.Pow(m_LastFriction, deltaTime);

            // Turns only the direction toward the facing, by a Handling * deltaTime fraction that
            // Slerp clamps to 1, and keeps the speed.
            m_Velocity = m_Velocity.magnitude * Vector3.Slerp(m_Velocity.normalized, forward.normalized, Handling * deltaTime);
        }

        m_RigidBody.velocity = m_Velocity;
        // The impulse is applied as a force on top of the assigned velocity and is never folded
        // into m_Velocity.
        m_RigidBody.AddForce(m_ImpulseForce, ForceMode2D.Force);

        m_ImpulseForce *= Mathf.Pow(VELOCITY_IMPULSE_DECAY_RATE, deltaTime);
        if (m_ImpulseForce.magnitude <= MIN_IMPULSE_VALUE)
        {
            m_ImpulseForce = Vector2.zero;
        }
    }

    public void LateFixedUpdateCarPhysics()
    {
        // Wall correction runs only in drift mode and while enabled through DoCorrection.
        if (!m_DoNotDrift && m_DoCorrection)
        {
            CorrectCollider();
        }
    }

    public void SetTargetAngle(float angle, float deltaTime)
    {
        // At rest, the reference direction falls back to up.
        Vector3 forward = Vector3.up;
        if (m_Velocity.magnitude > 0)
        {
            forward = m_Velocity;
        }

        Quaternion velocityRotation = Quaternion.FromToRotation(Vector3.up, forward);
        Quaternion impulseRotation = Quaternion.AngleAxis(angle + m_ImpulseTorque, Vector3.back);
        // Adds Euler angles component-wise: the velocity heading plus the steering angle plus the
        // impulse torque about the back axis.
        Quaternion wantedRotation = Quaternion.Euler(velocityRotation.eulerAngles + impulseRotation.eulerAngles);

        float steeringSpeed = SteeringSpeed;
        if (m_DoNotDrift)
        {
            // Without drift, turning scales with speed, so a car at speed 500 turns at half rate
            // and a stopped car cannot turn.
            float speedRatio = Mathf.Clamp01(m_Velocity.magnitude / MAX_STEERING_SPEED_VELOCITY);
            steeringSpeed *= speedRatio;
        }

        transform.rotation = Quaternion.RotateTowards(transform.rotation, wantedRotation, steeringSpeed * deltaTime);
        // Strips any x/y tilt left by the quaternion math, keeping the rotation in the 2D plane.
        transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);

        m_ImpulseTorque *= Mathf.Pow(TORQUE_IMPULSE_DECAY_RATE, deltaTime);
        if (Mathf.Abs(m_ImpulseTorque) <= MIN_IMPULSE_VALUE)
        {
            m_ImpulseTorque = 0.0f;
        }
    }

    /// <summary>
    /// Uses Time.fixedTime, the same clock that StartModifier and EndModifier stamp, so elapsed
    /// times are consistent.
    /// </summary>
    protected void UpdateModifiers()
    {
        for (int i = 0; i < m_CurrentModifiers.Count; i++)
        {
            m_CurrentModifiers[i].UpdateModifier(Time.fixedTime);
        }

        m_CurrentModifiers.RemoveAll(x => x.HasEnded);
    }

    protected void CorrectCollider()
    {
        // Casts the collider with a zero direction and handles the first hit whose collider is
        // tagged Wall.
        int count = m_Collider.Cast(Vector2.zero, m_CorrectionHits);
        for (int i = 0; i < count; i++)
        {
            if (m_CorrectionHits[i].collider.tag.CompareTo("Wall") == 0)
            {
                Collider2D collider = m_CorrectionHits[i].collider;

                Vector2 normal = m_CorrectionHits[i].normal;
                Vector2 toHitPoint = (m_CorrectionHits[i].point - (Vector2)transform.position).normalized;
                // Flips the normal when it points toward the hit point from the car center, so it
                // always points away from the wall.
                if (Vector2.Dot(toHitPoint.normalized, m_CorrectionHits[i].normal) > 0)
                {
                    normal *= -1;
                }

                m_RigidBody.transform.position += CORRECTION_DISTANCE * (Vector3)normal;
                // Pushes the collider out, then casts back toward the wall and moves forward by
                // the hit distance, so the collider ends up touching the same wall.
                int countSame = m_Collider.Cast(-normal, m_CorrectionHits, CORRECTION_DISTANCE);
                for (int j = 0; j < countSame; j++)
                {
                    if (m_CorrectionHits[j].collider == collider)
                    {
                        m_RigidBody.transform.position -= (Vector3)(m_CorrectionHits[j].distance * normal);
                        break;
                    }
                }

                // The return cast overwrote m_CorrectionHits, so the outer loop cannot continue
                // over the old results and only one wall is handled per call.
                break;
            }
        }
    }
}
