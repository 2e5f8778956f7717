using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    /// <summary>
    /// Minimum number of averaged samples before LowestFPS can change, so startup spikes are
    /// ignored.
    /// </summary>
    const int MIN_SAMPLE_COUNT_FOR_LOWEST = 10; // This is an arbitrary value that can be adjusted to get the "stabilized" low FPS you want.

    [SerializeField]
    private float m_update_interval = 0.2f;
    private int m_count;
    private int m_frames;
    private float m_last_interval;
    private float m_fps;
    private float m_current_avg_fps;
    /// <summary>
    /// Stays at float.MaxValue until MIN_SAMPLE_COUNT_FOR_LOWEST samples have been taken.
    /// </summary>
    private float m_lowest_fps = float.MaxValue;

    public float FPS { get { return m_fps;} }
    public float AverageFPS { get { return m_current_avg_fps;} }
    public float LowestFPS { get { return m_lowest_fps;} }

    private void Update()
    {
        m_frames++;
        float current_timestamp = Time.realtimeSinceStartup;
        if (current_timestamp > m_last_interval + m_update_interval)
        {
            // Divides by the real time elapsed, not the nominal interval. For example, 13 frames
            // over 0.25 s gives 52 FPS.
            m_fps = m_frames / (current_timestamp-m_last_interval);
            m_last_interval = current_timestamp;
            m_frames = 0;

            // Running mean over every sample since start. With a previous average of 60 and a 5th
            // sample of 50, it becomes 60 + (50 - 60) / 5 = 58.
            m_current_avg_fps += (m_fps - m_current_avg_fps) / (++m_count);

            // Only update this once enough samples have been taken for the average to stabilize.
            if (m_count >= MIN_SAMPLE_COUNT_FOR_LOWEST && m_current_avg_fps < m_lowest_fps)
                m_lowest_fps = m_current_avg_fps;
        }
    }

    private void Awake()
    {
         // Starts the first interval at spawn time so the first sample does not include time spent
         // before the component woke up.
         m_last_interval = Time.realtimeSinceStartup;
    }
}
