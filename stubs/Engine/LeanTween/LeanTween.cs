// Stand-in for LeanTween (DentedPixel's tweening library, not on NuGet): scale tweens that run over the
// engine's frames, as LeanTween runs them from the Update of its hidden "~LeanTween" object, by
// Time.deltaTime, with Robert Penner's "back" easings (overshoot 1.70158).
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    static LeanTween runner;
    readonly List<LTDescr> tweens = new List<LTDescr>();

    /// <summary>Scales the object's transform from its scale when the tween starts to `to` over `time` seconds.</summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        var d = new LTDescr(gameObject.transform, to, time);
        runner.tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (var d in tweens.ToArray())
            if (d.Step(Time.deltaTime)) tweens.Remove(d);
    }
}

public class LTDescr
{
    const float overshoot = 1.70158f;
    readonly Transform target;
    readonly Vector3 to;
    readonly float time;
    Vector3 from;
    float passed;
    bool started;
    Func<float, float> ease = t => t;

    internal LTDescr(Transform target, Vector3 to, float time)
    {
        this.target = target;
        this.to = to;
        this.time = time;
    }

    public LTDescr setEaseOutBack()
    {
        ease = t => { t -= 1f; return t * t * ((overshoot + 1f) * t + overshoot) + 1f; };
        return this;
    }

    public LTDescr setEaseInBack()
    {
        ease = t => t * t * ((overshoot + 1f) * t - overshoot);
        return this;
    }

    public LTDescr setEaseInOutBack()
    {
        ease = t =>
        {
            float s = overshoot * 1.525f;
            t *= 2f;
            if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
            t -= 2f;
            return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
        };
        return this;
    }

    /// <summary>Advances the tween; true when it has ended (or its object is gone).</summary>
    internal bool Step(float dt)
    {
        if (target == null) return true;
        if (!started) { from = target.localScale; started = true; }
        passed += dt;
        if (time <= 0f || passed >= time)
        {
            target.localScale = to;
            return true;
        }
        float k = ease(passed / time);
        target.localScale = from + (to - from) * k;
        return false;
    }
}
