using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// A component that renders tire tracks.
    /// </summary>
    public class TireTracks : Observer
    {
        // -- CONSTANTS --

        /// <summary>
        /// The default angle at which tire marks should turn on at.
        /// </summary>
        public const float DEFAULT_ANGLE_ON_THRESHOLD = 30.0f;
        /// <summary>
        /// The default angle at which tire marks should turn off at.
        /// </summary>
        public const float DEFAULT_ANGLE_OFF_THRESHOLD = 10.0f;
        /// <summary>
        /// The default speed at which to show the tire marks.
        /// </summary>
        public const float DEFAULT_VELOCITY_ON_THRESHOLD = 0.7f;
        /// <summary>
        /// The default speed at which to stop showing the tire marks.
        /// </summary>
        public const float DEFAULT_VELOCITY_OFF_THRESHOLD = 0.3f;
        /// <summary>
        /// The default speed at which to play screech sounds.
        /// </summary>
        public const float DEFAULT_VELOCITY_SCREECH_RATIO_THRESHOLD = 20.0f;
        /// <summary>
        /// The amount of time to wait before replaying the screeching sound again.
        /// </summary>
        public const float SCREECH_REPLAY_DELAY = 0.5f;

        /// <summary>
        /// The minimum values for the screech on threshold to use.
        /// </summary>
        private const float MIN_SCREECH_VELOCITY_ON_THRESHOLD = 0.5f;
        /// <summary>
        /// The maximum number of points that a track can have before we start a new one.
        /// </summary>
        private const int MAX_POINTS_IN_TRACK = 100;
        /// <summary>
        /// The maximum number of sets of tracks we can have on the screen at any given time.
        /// </summary>
        protected const int MAX_SETS_OF_TRACKS = 5;
        /// <summary>
        /// The number of vertices that a corner has for each line.
        /// </summary>
        protected const int NUM_CORNER_VERTICES = 0;
        /// <summary>
        /// The number of vertices that an end cap has for each line.
        /// </summary>
        protected const int NUM_END_CAP_VERTICES = 5;
        /// <summary>
        /// The name of the track line renderer gameObjects.
        /// </summary>
        private const string TRACK_RENDERER_NAME = "Track";

        private const float MIN_SMOKE_SIZE_BASE_VALUE = 3.5f;
        private const float MAX_SMOKE_SIZE_MULTIPLIER = 1.3f;
        private const float MAX_SMOKE_SIZE_BASE_VALUE = 3.5f;

        // -- FIELDS --

        /// <summary>
        /// The tire marks transforms that indicate the starting position of the tire marks.
        /// </summary>
        [SerializeField] protected Transform[] m_Anchors;
        /// <summary>
        /// The width of the track lines.
        /// </summary>
        [SerializeField] protected float m_LineWidth;
        /// <summary>
        /// The material to render the lines with.
        /// </summary>
        [SerializeField] protected Material m_LineMaterial;
        /// <summary>
        /// The particle systems for when the truck drifts.
        /// </summary>
        [SerializeField] protected ParticleSystem[] m_Particles;
        /// <summary>
        /// A delegate to instantiate the tire tracks on world shift.
        /// </summary>
        [SerializeField] protected WorldShifter m_Shifter;
        /// <summary>
        /// The angle at which the tire tracks turn on.
        /// </summary>
        [SerializeField] protected float m_AngleOnThreshold = DEFAULT_ANGLE_ON_THRESHOLD;
        /// <summary>
        /// The angle at which the tire tracks turn off.
        /// </summary>
        [SerializeField] protected float m_AngleOffThreshold = DEFAULT_ANGLE_OFF_THRESHOLD;
        /// <summary>
        /// The speed at which the tire marks turn on.
        /// </summary>
        [SerializeField] protected float m_VelocityOnThreshold = DEFAULT_VELOCITY_ON_THRESHOLD;
        /// <summary>
        /// The speed at which the tire marks turn off.
        /// </summary>
        [SerializeField] protected float m_VelocityOffThreshold = DEFAULT_VELOCITY_OFF_THRESHOLD;
        /// <summary>
        /// The speed at which to play screech sounds.
        /// </summary>
        [SerializeField] protected float m_VelocityScreechRatioThreshold = DEFAULT_VELOCITY_SCREECH_RATIO_THRESHOLD; 
        /// <summary>
        /// The color of the track.
        /// </summary>
        [SerializeField] protected Color m_TrackColor = DEFAULT_COLOR;
        /// <summary>
        /// If true, we are showing tire tracks.
        /// </summary>
        [SerializeField] protected bool m_IsTrackEnabled;
        /// <summary>
        /// The pool of track LineRenderers that we use.
        /// </summary>
        protected List<LineRenderer> m_LinePool = new List<LineRenderer>();
        /// <summary>
        /// The current lines we are building.
        /// </summary>
        protected List<LineRenderer> m_CurrentLines = new List<LineRenderer>();
        /// <summary>
        /// The current size keyframes we're working with.
        /// </summary>
        protected Keyframe[][] m_CurrentKeyframes;
        /// <summary>
        /// The current length that the lines are at now.
        /// </summary>
        protected float[] m_CurrentLineLengths;
        /// <summary>
        /// The current terrain.
        /// </summary>
        protected string m_TerrainID;

        /// <summary>
        /// The clip played before the current track loop.
        /// </summary>
        protected AudioClip m_CurrentTrackSFXStart;
        /// <summary>
        /// The current loop to play while drifting.
        /// </summary>
        protected AudioClip m_CurrentTrackSFXLoop;
        /// <summary>
        /// The clip played after the current track loop.
        /// </summary>
        protected AudioClip m_CurrentTrackSFXEnd;
        /// <summary>
        /// The SFX to play when we have screeching.
        /// </summary>
        [Space, Header("SFX")]
        [SerializeField] protected AudioClip[] m_ScreechSFXs;

        // -- UNITY METHODS --

        /// <summary>
        /// Called when the MonoBehaviour awakes.
        /// </summary>
        protected void Awake()
        {
            // Initialize our list stuff
            m_CurrentKeyframes = new Keyframe[m_Anchors.Length][];
            for (int idx = 0; idx < m_Anchors.Length; ++idx)
            {
                m_CurrentKeyframes[idx] = new Keyframe[MAX_POINTS_IN_TRACK];
            }
        }

        /// <summary>
        /// Called before the first frame.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if(m_Shifter == null)
            {
                m_Shifter = InGameServiceLocator.Instance.GetService<WorldShifter>();
            }

            if(m_Shifter != null)
            {
                // Subscribe to world shifts
                m_Shifter.OnWorldShifted += OnWorldShifted;
            }
            
            // Cache any other variables/references or subscribe to events
            for (int idx = 0; idx != m_Particles.Length; ++idx)
            {
                ParticleSystem.EmissionModule emission = m_Particles[idx].emission;
                // By default, the emission is disabled.
                emission.enabled = false;
                m_Particles[idx].Play();
            }

        }

        /// <summary>
        /// Called when the MonoBehaviour will be destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if(m_Shifter != null)
            {
                m_Shifter.OnWorldShifted -= OnWorldShifted;
            }
        }

        // -- METHODS --

        /// <summary>
        /// Shows the tire marks.
        /// </summary>
        /// <param name="deltaMovement"> The movement of the tires. </param>
        /// <param name="angle"> The drift angle of the car. </param>
        /// <param name="isEnabled"> If true, tire tracks are enabled. </param>
        public void ShowTireMarks(Vector2 deltaMovement, float angle, bool isEnabled)
        {
            m_IsTrackEnabled = isEnabled;

            float intensity = 0.0f;
            bool screeching = false;
            if (m_IsTrackEnabled && deltaMovement.sqrMagnitude > 0.0f && Mathf.Abs(deltaMovement.x) >= m_VelocityOnThreshold)
            {
                intensity = Mathf.Clamp01((angle - m_AngleOffThreshold) / (m_AngleOnThreshold - m_AngleOffThreshold));
                intensity *= Mathf.Clamp01((Mathf.Abs(deltaMovement.x) - m_VelocityOffThreshold) / (m_VelocityOnThreshold - m_VelocityOffThreshold));
                screeching = Mathf.Abs(deltaMovement.x) >= Mathf.Max(m_VelocityOnThreshold, MIN_SCREECH_VELOCITY_ON_THRESHOLD) * m_VelocityScreechRatioThreshold;

            }
            ShowTireMarks(intensity, screeching);
        }

        /// <summary>
        /// Shows the tire marks.
        /// </summary>
        /// <param name="intensity"> The intensity of the tire marks we are showing. </param>
        /// <param name="playScreechSFX"> If true, the screech sound effects are played. </param>
        public void ShowTireMarks(float intensity, bool playScreechSFX = true)
        {
            if (intensity > 0.0f)
            {
                // If we just need to start our tracks, start them
                if (m_CurrentLines.Count == 0)
                {
                    StartTracks(intensity);
                }
                // Else, update our current tracks
                else
                {
                    AddPoint(intensity);
                }

                for(int idx = 0; idx != m_Particles.Length; ++idx)
                {
                    // Play the particles
                    ParticleSystem.EmissionModule emission = m_Particles[idx].emission;
                    ParticleSystem.MainModule main = m_Particles[idx].main;

                    ParticleSystem.MinMaxCurve size = main.startSize;
                    size.constantMin = intensity + MIN_SMOKE_SIZE_BASE_VALUE;
                    size.constantMax = intensity * MAX_SMOKE_SIZE_MULTIPLIER + MAX_SMOKE_SIZE_BASE_VALUE;
                    main.startSize = size;

                    ParticleSystem.MinMaxCurve startRotation = main.startRotation;
                    LineRenderer line = m_CurrentLines[Mathf.Clamp(idx, 0, m_CurrentLines.Count - 1)];
                    Vector3 heading = line.GetPosition(line.positionCount - 1) - line.GetPosition(Mathf.Max(line.positionCount - 2, 0));
                    float angle = Vector2.SignedAngle(Vector2.up, heading);
                    startRotation.constant = Mathf.Deg2Rad * angle;
                    main.startRotation = startRotation;

                    emission.enabled = true;
                }

                // Play our screeching sounds
                if (m_ScreechSFXs != null && playScreechSFX)
                {
                    AudioManager.Instance.PlayRandomSFXClamped(m_ScreechSFXs, SCREECH_REPLAY_DELAY);
                }
            }
            // Else, clear out everything now
            else
            {
                // Remove references to the lines
                m_CurrentLines.Clear();

                for (int idx = 0; idx != m_Particles.Length; ++idx)
                {
                    // Stop emitting particles
                    ParticleSystem.EmissionModule emission = m_Particles[idx].emission;
                    emission.enabled = false;
                }

                // Stop the drift SFX if we can
                if (m_CurrentTrackSFXLoop != null && AudioManager.Instance.IsLoopingSFXPlaying(m_TerrainID))
                {
                    AudioManager.Instance.RemoveLoopingSFX(m_TerrainID);
                    AudioManager.Instance.StopLoopingSFX(m_TerrainID, false);
                }
            }
        }

        /// <summary>
        /// Initializes the tire track positions.
        /// </summary>
        /// <param name="tireTrackPositions"> The array of tire track positions to use for the initialization. </param>
        public void Initialize(Vector2[] tireTrackPositions)
        {
            for (int idx = 0; idx != m_Anchors.Length; ++idx)
            {
                m_Particles[idx].transform.localPosition = tireTrackPositions[idx];
                m_Anchors[idx].transform.localPosition = tireTrackPositions[idx];
                
            }
        }

        /// <summary>
        /// Changes the terrain for tire tracks.
        /// </summary>
        /// <param name="terrain"> The ID of the new terrain. </param>
        /// <param name="angleOnThreshold"> The angle at which the tire tracks turn on. </param>
        /// <param name="angleOffThreshold"> The angle at which the tire tracks turn off. </param>
        /// <param name="velocityOnThreshold"> The speed at which the tire marks turn on. </param>
        /// <param name="velocityOffThreshold"> The speed at which the tire marks turn off. </param>
        /// <param name="trackColor"> The color of the tire tracks. </param>
        /// <param name="isTrackEnabled"> If true, tire tracks are shown on this terrain. </param>
        /// <param name="trackScreechSFX"> The screech sound effects for this terrain. </param>
        /// <param name="trackStartSFX"> The clip played before the drift loop. </param>
        /// <param name="trackLoopSFX"> The loop played while drifting. </param>
        /// <param name="trackEndSFX"> The clip played after the drift loop. </param>
        public void ChangeTerrain(string terrain, float angleOnThreshold, float angleOffThreshold, float velocityOnThreshold, float velocityOffThreshold, Color trackColor, bool isTrackEnabled, AudioClip[] trackScreechSFX = null, AudioClip trackStartSFX = null, AudioClip trackLoopSFX = null, AudioClip trackEndSFX = null)
        {
            // Stop the SFX if it's playing
            if (!string.IsNullOrEmpty(m_TerrainID) && AudioManager.Instance.IsLoopingSFXPlaying(m_TerrainID))
            {
                AudioManager.Instance.StopLoopingSFX(m_TerrainID, false);
            }

            m_TerrainID = terrain;
            m_AngleOnThreshold = angleOnThreshold;
            m_AngleOffThreshold = angleOffThreshold;
            m_VelocityOnThreshold = velocityOnThreshold;
            m_VelocityOffThreshold = velocityOffThreshold;
            m_TrackColor = trackColor;
            m_IsTrackEnabled = isTrackEnabled;

            if (trackScreechSFX != null && trackScreechSFX.Length > 0)
            {
                m_ScreechSFXs = trackScreechSFX;
            }
            else
            {
                m_ScreechSFXs = null;
            }

            m_CurrentTrackSFXStart = trackStartSFX;
            m_CurrentTrackSFXLoop = trackLoopSFX;
            m_CurrentTrackSFXEnd = trackEndSFX;

            // Start new tracks
            StartTracks(0.0f);

        }

        // -- HELPERS --

        /// <summary>
        /// Starts a new set of tracks. This will either reset the existing track to have no points, or if it's full, it will pick a new track.
        /// </summary>
        /// <param name="intensity"> The intensity at the time that the track is starting at. </param>
        /// <param name="isCuttingLongTireMark"> If true, the new tracks continue from the end of the current ones. </param>
        private void StartTracks(float intensity, bool isCuttingLongTireMark = false)
        {
            // If we're cutting a long tire mark, we need to keep track of where we ended our last tire mark so it's continuous
            Vector3[] lastPositions = new Vector3[m_CurrentLines.Count];
            if(isCuttingLongTireMark)
            {
                for(int idx = 0; idx != m_CurrentLines.Count; ++idx)
                {
                    lastPositions[idx] = m_CurrentLines[idx].GetPosition(m_CurrentLines[idx].positionCount - 1);
                }
            }
            m_CurrentLines.Clear();

            //If our pool is full, extract the oldest points
            if (m_LinePool.Count >= (m_Anchors.Length * MAX_SETS_OF_TRACKS))
            {
                m_CurrentLines.AddRange(m_LinePool.GetRange(0, m_Anchors.Length));
                m_LinePool.RemoveRange(0, m_Anchors.Length);
            }
            // Otherwise, keep creating new ones
            else
            {
                // Create a new line
                while (m_CurrentLines.Count < m_Anchors.Length)
                {
                    LineRenderer line = new GameObject(TRACK_RENDERER_NAME).AddComponent<LineRenderer>();
                    line.transform.parent = this.transform;
                    line.transform.localPosition = Vector3.zero;
                    line.transform.localEulerAngles = Vector3.zero;
                    line.widthMultiplier = m_LineWidth;
                    line.numCornerVertices = NUM_CORNER_VERTICES;
                    line.numCapVertices = NUM_END_CAP_VERTICES;
                    line.useWorldSpace = true;
                    line.sharedMaterial = m_LineMaterial;
                    m_CurrentLines.Add(line);
                }
            }

            // Reinsert 
            m_LinePool.AddRange(m_CurrentLines);

            // Clear out our current tracks array
            for (int idx = 0; idx < m_CurrentLines.Count; ++idx)
            {
                ResetLine(m_CurrentLines[idx]);
                ResetKeyframes(ref m_CurrentKeyframes[idx]);
            }

            // Clear out our current lines lengths array
            m_CurrentLineLengths = new float[m_CurrentLines.Count];


            // Re-add in our last points if we have them
            if(isCuttingLongTireMark)
            {
                AddPoint(intensity, lastPositions);
            }

            // Add our first point
            AddPoint(intensity);

            // Start the particle effect
            for (int idx = 0; idx < m_Particles.Length; ++idx)
            {
                m_Particles[idx].Play();
            }

            // Play the drift sound
            if (m_CurrentTrackSFXLoop != null && m_IsTrackEnabled && !AudioManager.Instance.IsLoopingSFXPlaying(m_TerrainID))
            {
                AudioManager.Instance.PlayLoopingSFX(m_TerrainID, m_CurrentTrackSFXStart, m_CurrentTrackSFXLoop, m_CurrentTrackSFXEnd, 1.0f, false);
            }
        }

        /// <summary>
        /// Adds in a new point to the group of tracks. This will take the anchor transforms for each point and move it there, and either increase the tracks to the max number of points or shift the line until we have a continuous tracking line again.
        /// </summary>
        private void AddPoint(float intensity, Vector3[] pointOverrides = null)
        {
            if (m_CurrentLines.Count == 0)
            {
                return;
            }

            // If our current line is full, start new tracks
            if (m_CurrentLines[0].positionCount >= MAX_POINTS_IN_TRACK)
            {
                StartTracks(intensity, true);
            }
            // Otherwise, update the current tracks
            else
            {
                for (int idx = 0; idx < m_CurrentLines.Count && idx < m_Anchors.Length && idx < m_CurrentLineLengths.Length; ++idx)
                {
                    Vector3 position = m_Anchors[idx].position;
                    if (pointOverrides != null)
                    {
                        position = pointOverrides[idx];
                    }
                    m_CurrentLineLengths[idx] = AddPoint(m_CurrentLines[idx], intensity, position, m_CurrentLineLengths[idx], ref m_CurrentKeyframes[idx]);   
                }
            }
        }

        /// <summary>
        /// Resets the given line.
        /// </summary>
        /// <param name="line"> The line to reset. </param>
        private void ResetLine(LineRenderer line)
        {
            line.positionCount = 0;
            line.widthMultiplier = m_LineWidth;
            AnimationCurve curve = line.widthCurve;
            curve.keys = EMPTY_KEY_FRAMES;
            line.widthCurve = curve;
            Color color = m_TrackColor;
            line.startColor = color;
            line.endColor = color;
        }

        /// <summary>
        /// Adds the given point to the line.
        /// </summary>
        /// <param name="line"> The line we are updating. </param>
        /// <param name="intensity"> The intensity of the tire marks at this time. </param>
        /// <param name="position"> The position of the point we are adding. </param>
        /// <param name="oldLineLength"> The length of the line before we added the new point. </param>
        /// <param name="keyframes"> The keyframes for the curve that we are working on. </param>
        /// <returns> Returns the new length of the line. </returns>
        private float AddPoint(LineRenderer line, float intensity, Vector3 position, float oldLineLength, ref Keyframe[] keyframes)
        {
            int nextLineNumPoints;
            line.positionCount = nextLineNumPoints = line.positionCount + 1;

            int currLineNumPoints = nextLineNumPoints;
            line.SetPosition(line.positionCount - 1, position);

            float newNormalizedLastKeyframeTime = 0.0f;
            float lastLineSegmentLength = 0.0f;
            AnimationCurve curve = line.widthCurve;
            // Recalculate the distances
            if (currLineNumPoints > 1)
            {
                lastLineSegmentLength = Vector3.Distance(line.GetPosition(currLineNumPoints - 2), line.GetPosition(currLineNumPoints - 1));
                float newLineLength = oldLineLength + lastLineSegmentLength;
                float keyframeCompressionRatio = oldLineLength / newLineLength;
                for (int idx = 0; idx < currLineNumPoints; ++idx)
                {
                    keyframes[idx].time = keyframes[idx].time * keyframeCompressionRatio;
                }

                newNormalizedLastKeyframeTime = 1.0f;
            }

            keyframes[currLineNumPoints - 1].time = newNormalizedLastKeyframeTime;
            keyframes[currLineNumPoints - 1].value = intensity;
            curve.keys = keyframes;
            line.widthCurve = curve;
            return oldLineLength + lastLineSegmentLength;
        }

        /// <summary>
        /// Called when the world shifts and we need to recalculate our world positions to the new 0,0.
        /// </summary>
        /// <param name="distance"> The amount the world moved by. </param>
        private void OnWorldShifted(Vector3 distance)
        {
            // Shift our lines
            for(int idx = 0; idx < m_LinePool.Count; ++idx)
            {
                Vector3[] positions = new Vector3[m_LinePool[idx].positionCount];
                m_LinePool[idx].GetPositions(positions);
                for(int idx2 = 0; idx2 < positions.Length; ++idx2)
                {
                    positions[idx2] += distance;
                }
                m_LinePool[idx].SetPositions(positions);
            }

            // Shift our particle systems
            for(int idx = 0; idx < m_Particles.Length; ++idx)
            {
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[m_Particles[idx].particleCount];
                m_Particles[idx].GetParticles(particles);
                for(int idx2 = 0; idx2 < m_Particles[idx].particleCount; ++idx2)
                {
                    particles[idx2].position += distance;
                }
                m_Particles[idx].SetParticles(particles, particles.Length);
            }

            StartTracks(0.0f);
        }

        /// <summary>
        /// Resets the given keyframes to empty.
        /// </summary>
        /// <param name="keyframes"> The keyframes to reset. </param>
        private void ResetKeyframes(ref Keyframe[] keyframes)
        {
            for (int idx = 0; idx < keyframes.Length; ++idx)
            {
                keyframes[idx].time = 1.01f;
                keyframes[idx].value = 0.0f;
            }
        }
        public static readonly Color DEFAULT_COLOR = new Color(0, 0, 0, 0);

        // An empty set of keyframes used to clear width curves.
        private static Keyframe[] EMPTY_KEY_FRAMES = new Keyframe[0];
    }
}
