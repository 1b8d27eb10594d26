/*
 * Loads one aircraft type's performance figures from an XML text asset and turns them into
 * per-second speeds, accelerations and climb rates. The constructor reads every figure once from
 * attributes of the document's last top-level node. Later getters only read the loaded fields,
 * except for the altitude-based cruise getter, which can overwrite _optimalalt. Speeds use the
 * knots-to-feet-per-second factor 1.68781 and are divided by _detail. _detail is set to 1 here and
 * assigned nowhere else, so the division leaves values unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class Airptype {
    public const float TAXI_SPEED = 20.0f;
    /// <summary>
    /// 35% of the taxi speed, so 20 × 0.35 = 7 knots.
    /// </summary>
    public const float TAXICAR_SPEED = TAXI_SPEED * 0.35f;
    public enum CLASSES
    {
        UNKNOWN = -1,
        WIDE_BODY_JET,
        NARROW_BODY_JET,
        REGIONAL_JET,
        TURBOPROP,
        PROP,
        NUM,
    }
    public enum CATEGORY
    {
        I,
        II,
        III,
    }
    List<Transform> _lamps;
    public string _type;
    public string _code;
    public string _icao;
    List<string> _icaos;
    public float _length;
    float _cruspeed;
    float  _cruspeedmin;
    float _cruspeedmax;
    float _landingspeed;
    float _takeoffspeed;
    public float _landinglen;
    public float _takeofflen;
    float _nosepos;
    float _tailpos;
    float _rateofclimb;
    float _rateofdecent;
    float _rateofclimb10k;
    float _rateofclimb30k;
    float _detail;
    float _speed10k;
    float _speed10kmin;
    float _speed10kmax;
    float _speed0kmin;
    float _speed0kmax;
    public float _optimalalt;
    public CATEGORY _category;
    public CLASSES _class;
    public Int64 _netcrc;
    public Airptype(UnityEngine.Object asset) {
        TextAsset txt = (TextAsset)asset;
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(txt.text);
        // LastChild skips a leading XML declaration or comment, so the aircraft element must be
        // the final top-level node.
        XmlNode root = doc.LastChild;
        _detail = 1f;
        string value;
        value = root.Attributes["type"].Value;
        if (value != null)
            _type = value;
        value = root.Attributes["code"].Value;
        if (value != null)
            _code = value;
        _class = (CLASSES)TM.s2i(root, "class");
        _category = (CATEGORY)TM.s2i(root, "category");
        _length = TM.s2f(root, "length");
        _cruspeed = TM.s2f(root, "cruspeed");
        _cruspeedmin = TM.s2f(root, "minspeedcruise");
        _cruspeedmax = TM.s2f(root, "maxspeedcruise");
        _landingspeed = TM.s2f(root, "landingspeed");
        _takeoffspeed = TM.s2f(root, "takeoffspeed");
        _landinglen = TM.s2f(root, "landinglen");
        _takeofflen = TM.s2f(root, "takeofflen");
        _rateofclimb = TM.s2f(root, "rateofclimb");
        _rateofdecent = TM.s2f(root, "rateofdecent");
        _rateofclimb10k = TM.s2f(root, "rateofclimb10k");
        _rateofclimb30k = TM.s2f(root, "crurate");
        _speed10k = TM.s2f(root, "speed10k");
        _speed10kmin = TM.s2f(root, "minspeed10k");
        _speed10kmax = TM.s2f(root, "maxspeed10k");
        _speed0kmin = TM.s2f(root, "minspeedtower");
        _speed0kmax = TM.s2f(root, "maxspeedtower");
        _optimalalt = TM.s2f(root, "optimalalt");
        // The sum of two string hashes is shifted left by 32 bits, so the low 32 bits of the key
        // are always zero. _icao is still null at this point and adds nothing to the first string.
        _netcrc = ((long)(_icao + _type).GetHashCode() + (long)("" + _code + _class + _category).GetHashCode()) << 32;
        Debug.Log("Airptype loaded: " + _type +" , " + _code + " ");
    }

    public float getRateOfClimbfpf()
    {
        // Divides the loaded rate by 60, as the other rate getters below do.
        return _rateofclimb / 60f;
    }

    public float getRateOfDecentfpf()
    {
        return _rateofdecent / 60f;
    }

    public float getRateOfClimbfpf10k()
    {
        return _rateofclimb10k / 60f;
    }

    public float getRateOfClimbfpf30k()
    {
        return _rateofclimb30k / 60f;
    }

    public float getCrusingSpeedfpfALT(float alt)
    {
        float spd = 0f;
        if (alt < 10000)
        {
            // Blends linearly from the capped 250-knot speed at altitude 0 to the 10k speed at
            // 10000. At 5000 the result is the plain average of the two.
            spd = (getLowSpeedppf() * (10000 - alt) + getSpeed10kppf() * alt) / 10000;
        }
        else
        {
            alt -= 10000;
            if (_optimalalt < 2000 || _optimalalt > 100000)
                _optimalalt = 30000;
            // Blends from the 10k speed to cruise speed over _optimalalt feet above 10000. At
            // 20000 with the default, alt is 10000 and the result is (speed10k × 20000 + cruise ×
            // 10000) / 30000. Above 40000 the formula extrapolates past the cruise speed.
            spd = (getSpeed10kppf() * (_optimalalt - alt) + getCrusingSpeedfpf() * alt) / _optimalalt;
        }
        return spd;
    }

    public float getMinSpeedfpfALT(float alt)
    {
        // The 12000 threshold picks the tower limits below it and the 10k limits from 12000 up.
        // getKnotsSpeedppf converts the chosen limit and caps it at cruise speed.
        if(alt < 12000)
        { 
            return getKnotsSpeedppf(_speed0kmin);
        }
        else
        {
            return getKnotsSpeedppf(_speed10kmin);
        }
    }

    public float getMaxSpeedfpfALT(float alt)
    {
        if (alt < 12000)
        {
            return getKnotsSpeedppf(_speed0kmax);
        }
        else
        {
            return getKnotsSpeedppf(_speed10kmax);
        }
    }

    public float getMachSpeedfpf(float mach)
    {
        // The mach value is multiplied by 661.7 and 1.68781 and divided by 100. A loaded cruise
        // value of 78 therefore gives the same result as a mach argument of 0.78.
        float spd = mach * 661.7f * 1.68781f / 100;
        spd /= _detail;
        return spd;
    }

    public float getCrusingSpeedfpf()
    {
        float spd = _cruspeed * 661.7f * 1.68781f / 100;
        spd /= _detail;
        return spd;
    }
    
    public float getSpeed10kppf()
    {
        float spd = _speed10k * 1.68781f;
        spd /= _detail;
        return spd;
    }
    public float getLandingBorderppf()
    {
        // Time to lose 100 feet at the descent rate, times the capped 250-knot speed, minus the
        // distance from TM.feetToPx(300).
        float droptime = 100.0f / getRateOfDecentfpf();
        float speed = getLowSpeedppf();
        float ratelen = TM.feetToPx(300);
        return droptime * speed - ratelen;
    }
    public float getLandingSpeedppf()
    {
        float spd = _landingspeed * 1.68781f;
        spd /= _detail;
        
        return spd;
    }
    public float getTakeoffAccelerationppf()
    {
        // Half the takeoff speed, converted from knots to m/s, is the mean speed of a uniform run
        // from rest. The runway length divided by that mean gives the roll time.
        float v = _takeoffspeed * 0.5144445f / 2;
        float len = _takeofflen * TM.FEET_TO_METER;
        float t = len / v;
        return getTakeoffSpeedppf() / t;
    }

    public float getAirAccelerationppf(float currspd)
    {
        float v = _takeoffspeed * 0.5144445f / 2;
        float len = _takeofflen * TM.FEET_TO_METER;
        float t = len / v;
        float fa = getTakeoffSpeedppf() / t;
        // Acceleration shrinks as current speed grows, losing one unit per 9000 of speed, and is
        // clamped at zero instead of going negative.
        fa -= currspd / 9000;
        if (fa < 0.0f)
            fa = 0.0f;
        return fa;
    }

    public float getTaxiAccelerationppf()
    {
        return 4.8228345f / _detail;
    }

    public float getCrusingSpeedppf()
    {
        // Same formula as getCrusingSpeedfpf. The result is the ceiling for every capped getter
        // below.
        float spd = _cruspeed * 661.7f * 1.68781f / 100;
        spd /= _detail;
        return spd;
    }
    
    public float getLowSpeedppf()
    {
        // 250 knots is about 421.95 ft/s. It is capped at cruise speed, so a slow aircraft never
        // gets a low speed above its cruise speed.
        float spd = 250.0f * 1.68781f;
        spd /= _detail;
        float max = getCrusingSpeedppf();
        if (spd > max)
            return max;
        return spd;
    }

    public float getKnotsSpeedppf(float knots)
    {
        float spd = knots * 1.68781f;
        spd /= _detail;
        float max = getCrusingSpeedppf();
        if (spd > max)
            return max;
        return spd;
    }

    public float getApproachSpeedppf()
    {
        float spd = 220f * 1.68781f;
        spd /= _detail;
        float max = getCrusingSpeedppf();
        if (spd > max)
            return max;
        return spd;
    }
    public float getTakeoffSpeedppf()
    {
        float spd = _takeoffspeed * 1.68781f;
        spd /= _detail;
        return spd;
    }
    public float convertPpfToKnots(float ppf)
    {
        // Reverses getKnotsSpeedppf but ignores its cruise cap, so a capped value does not convert
        // back to the knots that were passed in.
        ppf *= _detail;
        ppf /= 1.68781f;
        return ppf;
    }
    public float getTaxiSpeedppf() //дорожка
    {
        float spd = TAXI_SPEED * 1.68781f;
        spd /= _detail;
        return spd;
    }
    public float getTaxiCarSpeedppf() //наземный транспорт
    {
        float spd = TAXICAR_SPEED * 1.68781f;
        spd /= _detail;
        return spd;
    }
    
    public float getTurnSpeedrpf()
    {
        return 2.5f;
    }
    public float getTurnRadius()
    {
        // At 2.5 degrees per second a full circle takes 144 seconds. That time times the low speed
        // gives the circumference, and dividing by 2 and 3.13 gives the radius.
        float rad = 360f / getTurnSpeedrpf();
        rad *= getLowSpeedppf();
        rad = rad / 2 / 3.13f;
        return rad;
    }
}
