// Stand-in for LeanTween, the tweening library the game ships: scale tweens with onUpdate (the time ratio, 0 to 1),
// onComplete and ease, and sequences of delays and actions, all advanced by the engine's frame step.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear,
    easeOutCubic
}

public class LTDescr
{
    public int id;
    internal GameObject m_target;
    internal Vector3 m_from, m_to;
    internal float m_time, m_passed;
    internal Action m_onComplete;
    internal Action<float> m_onUpdate;
    internal LeanTweenType m_ease;

    public LTDescr setOnComplete(Action onComplete)
    {
        m_onComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        m_onUpdate = onUpdate;
        return this;
    }

    public LTDescr setEase(LeanTweenType ease)
    {
        m_ease = ease;
        return this;
    }
}

public class LTSeq
{
    public int id;
    private float m_delay;

    public LTSeq append(float delay)
    {
        m_delay += delay;
        return this;
    }

    public LTSeq append(Action callback)
    {
        LeanTween.Add(new LTDescr { id = id, m_time = m_delay, m_onComplete = callback });
        return this;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    private static int s_lastId;
    private static GameObject s_driver;

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr { id = ++s_lastId, m_target = gameObject, m_from = gameObject.transform.localScale, m_to = to, m_time = time });
    }

    public static LTSeq sequence() => new LTSeq { id = ++s_lastId };

    public static void cancel(int id) => s_tweens.RemoveAll(tween => tween.id == id);

    public static void cancel(GameObject gameObject) => s_tweens.RemoveAll(tween => ReferenceEquals(tween.m_target, gameObject));

    internal static LTDescr Add(LTDescr tween)
    {
        if (!s_driver)
        {
            s_driver = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(s_driver);
            s_driver.AddComponent<Driver>();
        }
        s_tweens.Add(tween);
        return tween;
    }

    private static void Advance(float deltaTime)
    {
        foreach (LTDescr tween in s_tweens.ToArray())
        {
            // A tween canceled by an earlier callback, or whose object is gone, goes without a call.
            if (!s_tweens.Contains(tween) || (!(tween.m_target is null) && !tween.m_target))
            {
                s_tweens.Remove(tween);
                continue;
            }

            tween.m_passed += deltaTime;
            float ratio = Mathf.Clamp(tween.m_passed / tween.m_time, 0f, 1f);
            if (tween.m_target)
            {
                // easeOutCubic is the only curve here, 1 − (1 − t)³; for example, t = 0.5 gives
                // 0.875. LeanTween's own enum has many more eases, which this stub lacks, and any
                // other value is linear.
                float eased = tween.m_ease == LeanTweenType.easeOutCubic ? 1f - (1f - ratio) * (1f - ratio) * (1f - ratio) : ratio;
                tween.m_target.transform.localScale = Vector3.Lerp(tween.m_from, tween.m_to, eased);
            }
            tween.m_onUpdate?.Invoke(ratio);
            if (ratio >= 1f)
            {
                s_tweens.Remove(tween);
                tween.m_onComplete?.Invoke();
            }
        }
    }

    private class Driver : MonoBehaviour
    {
        private void Update() => Advance(Time.deltaTime);
    }
}
