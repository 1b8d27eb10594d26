/*
 * Static helpers for the XY map plane, headings, XML and string parsing, and time-of-day text.
 * Headings are in degrees, with 0 pointing along -Y and 90 along +X. CalcRotVec builds vectors in
 * that convention and CalcDir reads headings back from it. Times of day are fractions of a day,
 * converted to and from "HH:MM" text.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections;

public class TM
{
    public const float FEET_TO_METER = 0.3048f;

    /// <summary>
    /// Waits on realtimeSinceStartup, which ignores Time.timeScale, so the coroutine still finishes
    /// while the game is paused. It checks once at the end of each frame.
    /// </summary>
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return new WaitForEndOfFrame();
        }
    }
    /// <summary>
    /// Example: rot 0 gives (0,-len,0) and rot 90 gives (len,0,0).
    /// </summary>
    public static Vector3 CalcRotVec(float rot, float len)
    {
        Vector3 vec = Vector3.zero;
        vec.x = len * Mathf.Sin(rot * Mathf.PI / 180.0f);
        vec.y = -len * Mathf.Cos(rot * Mathf.PI / 180.0f);
        return vec;
    }
    /// <summary>
    /// Example: p=(1,2,0) with scale 1 gives (1,0,-2). Map Y becomes negative world Z and height is
    /// zeroed.
    /// </summary>
    public static Vector3 get3Dpos(Vector3 p)
    {
        p *= Game.instance.GLOBAL_SCALE;
        p.z = -p.y;
        p.y = 0;
        return p;
    }
    /// <summary>
    /// c1&lt;=0 means the nearest point is sp0, and c2&lt;=c1 means it is sp1. Otherwise it is
    /// sp0+v*(c1/c2). The dot products include Z, but the returned distance is in XY only.
    /// </summary>
    public static float distVec3toSegment(Vector3 p, Vector3 sp0, Vector3 sp1)
    {
        Vector3 v = sp1 - sp0;
        Vector3 w = p - sp0;

        float c1 = Vector3.Dot(w, v);
        if (c1 <= 0)
            return dxy(p, sp0);

        float c2 = Vector3.Dot(v, v);
        if (c2 <= c1)
            return dxy(p, sp1);

        float b = c1 / c2;
        Vector3 pb = v;
        pb *= b;
        pb += sp0;
        return dxy(p, pb);
    }

    /// <summary>
    /// s is the parameter along the second segment and t along the first, and both must lie in
    /// [0,1]. The hit point is rebuilt from t on the first segment, with Z set to 0.
    /// </summary>
    public static bool SegmentIntersect(Vector3 _str, Vector3 _stp, Vector3 _lstr, Vector3 _lstp, out Vector3 _out)
    {
        float a1 = _stp.x - _str.x;
        float a2 = _stp.y - _str.y;
        float b1 = _lstp.x - _lstr.x;
        float b2 = _lstp.y - _lstr.y;

        float s = (-a2 * (_str.x - _lstr.x) + a1 * (_str.y - _lstr.y)) / (-b1 * a2 + a1 * b2);
        float t = (+b1 * (_str.y - _lstr.y) - b2 * (_str.x - _lstr.x)) / (-b1 * a2 + a1 * b2);

        if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
        {
            _out.x = _str.x + (t * a1);
            _out.y = _str.y + (t * a2);
            _out.z = 0;
            return true;
        }
        _out = Vector3.zero;
        return false;
    }
    public static bool SegmentIntersect(Vector3 _str, Vector3 _stp, Vector3 _lstr, Vector3 _lstp)
    {
        float a1 = _stp.x - _str.x;
        float a2 = _stp.y - _str.y;
        float b1 = _lstp.x - _lstr.x;
        float b2 = _lstp.y - _lstr.y;

        float s = (-a2 * (_str.x - _lstr.x) + a1 * (_str.y - _lstr.y)) / (-b1 * a2 + a1 * b2);
        float t = (+b1 * (_str.y - _lstr.y) - b2 * (_str.x - _lstr.x)) / (-b1 * a2 + a1 * b2);

        if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
        {
            return true;
        }
        return false;
    }
    public static float milesToFeet(float s)
    {
        return s * 6076;
    }

    public static float feetToPx(float s)
    {
        return s;
    }


    /// <summary>
    /// Squared XY distance, for comparisons without the square root that dxy takes.
    /// </summary>
    public static float d2xy(ref Vector3 p1, ref Vector3 p2)
    {
        return ((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));
    }
    public static float d2xy(Vector3 p1, Vector3 p2)
    {
        return ((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));
    }
    public static float Len2(ref Vector3 p1)
    {
        return (p1.x * p1.x + p1.y * p1.y + p1.z * p1.z);
    }
    /// <summary>
    /// Example: a target directly +X gives 90, -Y gives 0 and +Y gives 180, the inverse of
    /// CalcRotVec.
    /// </summary>
    public static float CalcDir(Vector3 from, Vector3 to)
    {
        float dir = -Mathf.Atan2(-(to.y - from.y), (to.x - from.x)) * 180.0f / Mathf.PI + 90;
        if (dir < 0)
            dir += 360;
        if (dir >= 360)
            dir -= 360;
        return dir;
    }
    /// <summary>
    /// Uses the same convention on the XZ plane. The raw value lies in [-90,270), so only negative
    /// results need wrapping.
    /// </summary>
    public static float CalcDir3D(Vector3 from, Vector3 to)
    {
        float dir = -Mathf.Atan2(-(to.z - from.z), (to.x - from.x)) * 180.0f / Mathf.PI + 90;
        if (dir < 0)
            dir += 360;
        return dir;
    }
    /// <summary>
    /// For inputs in [0,360), one correction lands the result in [-180,180). Example: to 10, from
    /// 350 gives -340, then 20.
    /// </summary>
    public static float DeltaAngle(float to, float from)
    {
        float delta = (to - from);
        if (delta >= 180)
            delta -= 360;
        if (delta < -180)
            delta += 360;
        return delta;
    }
    public static float dxy(ref Vector3 p1, ref Vector3 p2)
    {
        return Mathf.Sqrt((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));
    }
    public static float dxy(Vector3 p1, Vector3 p2)
    {
        return Mathf.Sqrt((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));
    }

    /// <summary>
    /// Returns 0 when the attribute is absent. Text that is present but not a number makes
    /// float.Parse throw.
    /// </summary>
    public static float s2f(XmlNode o, string key)
    {
        if (o.Attributes[key] != null && o.Attributes[key].Value != null)
            return float.Parse(o.Attributes[key].Value);
        return 0;
    }
    public static int s2i(XmlNode o, string key)
    {
        if (o.Attributes[key] != null && o.Attributes[key].Value != null)
            return int.Parse(o.Attributes[key].Value);
        return 0;
    }
    /// <summary>
    /// Unlike the XmlNode overload, bad or null text returns def instead of throwing.
    /// </summary>
    public static float s2f(string o, float def)
    {
        float p;
        if (float.TryParse(o, out p))
        {
            return p;
        }
        return def;
    }

    public static int s2i(string o, int def)
    {
        int p;
        if (int.TryParse(o, out p))
        {
            return p;
        }
        return def;
    }
    /// <summary>
    /// Reads the digits at positions 0, 1, 3 and 4 and ignores the rest. Example: "06:30" with gmt
    /// 2 gives 23400/86399 ≈ 0.271, plus 2/24 ≈ 0.354.
    /// </summary>
    public static float StrTimeToFloatTime(string time, int gmt)
    {
        float ret = ((int)time[0] - 48) * 10 + ((int)time[1] - 48);
        ret *= 60 * 60;
        ret += (((int)time[3] - 48) * 10 + ((int)time[4] - 48)) * 60;
        ret /= 24 * 60 * 60 - 1;
        ret += gmt / 24.0f;
        if (ret > 1)
            ret--;
        if (ret < 0)
            ret++;
        return ret;
    }
    /// <summary>
    /// Keeps only the lowest size digits, zero-padded: 7 gives "07" and 123 gives "23" when size is
    /// 2.
    /// </summary>
    public static string GetPadNum(int num, int size)
    {
        string s = string.Empty;
        for (int i = 0; i < size; i++)
        {
            s = string.Empty + (num % 10) + s;
            num /= 10;
        }
        return s;
    }
    /// <summary>
    /// Example: 0.5 gives "12:00:00".
    /// </summary>
    public static string FloatTimeToStrTime(float time)
    {
        int hours = (int)(time * 24);
        int mins = (int)((time * 24 * 60) % 60);
        int secs = (int)((time * 24 * 60 * 60) % 60);
        return GetPadNum(hours, 2) + ":" + GetPadNum(mins, 2) + ":" + GetPadNum(secs, 2);
    }
    public static float TILTSPEED()
    {
        return Time.fixedDeltaTime * Game.instance.speedup;
    }
    /// <summary>
    /// Rotates the XY direction 90 degrees counter-clockwise and normalizes it, with Z taken from
    /// prev. Example: prev (0,0,0) and next (1,0,0) give (0,1,0).
    /// </summary>
    public static Vector3 CreateLineNormal(Vector3 prev, Vector3 next)
    {
        Vector3 n = next - prev;
        n.z = prev.z;
        float p = n.x;
        n.x = -n.y;
        n.y = p;
        n.Normalize();
        return n;
    }
    /// <summary>
    /// Depth-first search that checks root itself first and returns the first match in child order,
    /// or null.
    /// </summary>
    public static Transform reFindChild(Transform root, string n)
    {
        if (root.name == n)
        {
            return root;
        }
        Transform ret = null;
        for (int i = 0; i < root.childCount && ret == null; i++)
        {
            ret = reFindChild(root.GetChild(i), n);
        }
        return ret;
    }
    public static string f2s(float i)
    {
        return i2s((int)i);
    }
    /// <summary>
    /// Pads to at least three digits: 7 becomes "007" and 1234 stays "1234". f2s truncates toward
    /// zero before calling this.
    /// </summary>
    public static string i2s(int i)
    {
        string p = string.Empty;
        if (i < 100)
            p += "0";
        if (i < 10)
            p+= "0";
        p += i.ToString();
        return p;
    }
}
