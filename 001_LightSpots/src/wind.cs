/*
 * Simulates wind direction and force as static values other code reads, and judges whether they
 * allow landing on a runway. Start seeds both from the base settings and the player's forecast
 * setting, then backs up the adjusted bases. UpdateForecast rescales from those backups by the
 * weather forecaster level. FixedUpdate drives UpdateIt, which drifts the wind toward fresh random
 * targets under randomly chosen plans.
 */
using UnityEngine;

public class Wind : MonoBehaviour
{
    /// <summary>
    /// Stays null, with the component disabled, when Settings.PRO_VERSION is off.
    /// </summary>
    public static Wind instance;

    /// <summary>
    /// Stability in percent. alfa = _wi_stab/100 weights the base values against randomness.
    /// </summary>
    public float _wi_stab = 70.0f;
    public float _wi_fall = 5.0f;
    public float _wi_dir = 90.0f;
    public float _wi_forcemin = 5.0f;
    public float _wi_forcemax = 35.0f;

    private float bak_wi_stab = 70.0f;
    private float bak_wi_fall = 5.0f;
    private float bak_wi_dir = 90.0f;
    private float bak_wi_forcemin = 5.0f;
    private float bak_wi_forcemax = 35.0f;

    public static float _winddir = 0.0f;
    public static float _windforce = 0.0f;

    /// <summary>
    /// Plans are 0 for drift toward the target, 1 for pushing up and 2 for pushing down. They are
    /// redrawn when _windplantimer runs out.
    /// </summary>
    private int _windforceplan = 0;
    private int _winddirplan = 0;
    private float _windplantimer = 0;
    public enum RESULT
    {
        WIND_OK,
        WIND_TAIL,
        WIND_CROSS
    }

    void Awake()
    {
        if (Settings.PRO_VERSION)
        {
            instance = this;
        } else
        {
            this.enabled = false;
            instance = null;
        }
    }

    /// <summary>
    /// Scales the backed-up base values every call, so the factor never compounds. For example, factor
    /// 2 with bases 5 and 35 gives a minimum of 5*2 + 1*35 = 45 and a maximum of 70.
    /// </summary>
    void UpdateForecast()
    {
        if (UniStormWeatherSystem_C.instance.staticWeather)
            return;

        float factor = 1.0f;
        switch (UniStormWeatherSystem_C.instance.weatherForecaster)
        {
            case 2:
            case 11:
                factor = 1.5f;
                break;
            case 3:
            case 12:
                factor = 2.0f;
                break;
        }
        _wi_stab = bak_wi_stab * factor;
        _wi_fall = bak_wi_fall * factor;
        _wi_dir = bak_wi_dir * factor;
        _wi_forcemin = bak_wi_forcemin * factor + (factor-1.0f) * bak_wi_forcemax;
        _wi_forcemax = bak_wi_forcemax * factor;
    }
    // Use this for initialization
    void Start()
    {
        // Example with the defaults: alfa is 0.7, so the direction is 63 plus up to 108 degrees of
        // randomness.
        float alfa = _wi_stab / 100.0f;
        _winddir = _wi_dir * alfa + Random.Range(0.0f, 1.0f) * 360.0f * (1.0f - alfa);
        float mix = Random.Range(0.0f, 1.0f);
        _windforce = _wi_forcemin * alfa * mix + (1.0f - alfa) * Random.Range(0.0f, 1.0f) * (_wi_forcemax - _wi_forcemin) + _wi_forcemax * alfa * (1.0f - mix);

        _windforceplan = 0;
        _windplantimer = 0;
        // Forecast 1 freezes the wind at the base direction with zero force and ranges. Forecast 0
        // halves the force values, and 2 or 3 halves stability and doubles force.
        if (Settings.instance.forecast == 1)
        {
            _winddir = _wi_dir;
            _windforce = 0;
            _wi_stab = 0;
            _wi_fall = 0;
            _wi_forcemin = 0;
            _wi_forcemax = 0;
        }
        else if (Settings.instance.forecast == 0)
        {
            _windforce /= 2;
            _wi_fall /= 2;
            _wi_forcemin /= 2;
            _wi_forcemax /= 2;
        }
        else if ((Settings.instance.forecast == 2) || (Settings.instance.forecast == 3))
        {
            _wi_stab /= 2;
            _windforce *= 2;
            _wi_fall *= 2;
            _wi_forcemin *= 2;
            _wi_forcemax *= 2;
        }
        // Backups must be taken before UpdateForecast, which overwrites the live fields from them.
        bak_wi_stab = _wi_stab;
        bak_wi_fall = _wi_fall;
        bak_wi_dir = _wi_dir;
        bak_wi_forcemin = _wi_forcemin;
        bak_wi_forcemax = _wi_forcemax;
        UpdateForecast();
    }

    void UpdateIt(float sync)
    {
        UpdateForecast();
        if (_windplantimer <= 0)
        {
            // Integer Random.Range excludes its upper bound, so plans are 0 to 2 and the timer
            // gets 1000 to 3999.
            _windforceplan = Random.Range(0, 3);
            _winddirplan = Random.Range(0, 3);
            _windplantimer = 1000 + Random.Range(0, 3000);
        }
        _windplantimer -= sync;
        float alfa = _wi_stab / 100.0f;
        // With stability 70, stab is 3000, so each step closes sync/3000 of the gap to the target
        // force. Direction moves four times slower.
        float stab = (1.0f - alfa) * 10000;
        float mix = Random.Range(0.0f, 1.0f);
        float _ndir = _wi_dir * alfa + Random.Range(0.0f, 1.0f) * 360.0f * (1.0f - alfa);
        float _nforce = _wi_forcemin * alfa * mix + (1.0f - alfa) * Random.Range(0.0f, 1.0f) * (_wi_forcemax - _wi_forcemin) + _wi_forcemax * alfa * (1.0f - mix);

        switch (_windforceplan)
        {
            case 0:
                _windforce += (_nforce - _windforce) / stab * sync;
                break;
            case 1:
                // Leaving the min-max range drains the timer three times faster, which ends the
                // plan sooner.
                _windforce += Mathf.Abs(_nforce - _windforce) / stab * sync;
                if (_windforce > _wi_forcemax)
                {
                    _windplantimer += -sync * 3;
                }
                break;
            case 2:
                _windforce -= Mathf.Abs(_nforce - _windforce)  / stab * sync;
                if (_windforce < _wi_forcemin)
                {
                    _windplantimer += -sync * 3;
                }
                break;
        }
        if (_windforce < 0)
            _windforce = 0;

        switch (_winddirplan)
        {
            case 0:
                _winddir += (_ndir - _winddir) / (stab * 4) * sync;
                break;
            case 1:
                _winddir += Mathf.Abs(_ndir - _winddir) / (stab * 4) * sync;
                // When the direction strays more than alfa*180 degrees from the base, about half
                // the step is undone.
                if (Mathf.Abs(TM.DeltaAngle(_winddir, _wi_dir)) > alfa * 180)
                {
                    _winddir -= Mathf.Abs(_ndir - _winddir) / (stab * 4) * sync / 2.0f;
                }
                break;
            case 2:
                _winddir += -Mathf.Abs(_ndir - _winddir) / (stab * 4) * sync;
                if (Mathf.Abs(TM.DeltaAngle(_winddir, _wi_dir)) > alfa * 180)
                {
                    _winddir -= -Mathf.Abs(_ndir - _winddir) / (stab * 4) * sync / 2.0f;
                }
                break;
        }
    }

    void FixedUpdate()
    {
        // Nothing changes while loading. At speedup n, n steps of one fixed delta run per physics
        // tick.
        if (Game.instance.loading)
            return;

        float dftt = Time.fixedDeltaTime;
        for (int s = 0; s < Game.instance.speedup; s++)
        {
            UpdateIt(dftt);
        }
    }

    public RESULT AskLandingWind(Road runway)
    {
        // The wind angle is measured against the first runway heading. Under 30 degrees counts as
        // hdg 0, under 90 as hdg 1, and anything else as 2.
        float angle = Mathf.Abs(TM.DeltaAngle(runway.runwayheading[0], _winddir));
        float force = _windforce;
        int hdg = 2; // back
        if (angle < 30)
        {
            hdg = 0;
        }
        else
            if (angle < 90)
        {
            hdg = 1;
        }
        // Force above 10 at hdg 0 gives WIND_TAIL and above 17 at hdg 1 gives WIND_CROSS. hdg 2
        // always gives WIND_OK.
        if ((hdg == 0) && (force > 10))
        {
            return RESULT.WIND_TAIL;
        }
        if ((hdg == 1) && (force > 17))
        {
            return RESULT.WIND_CROSS;
        }

        return RESULT.WIND_OK;
    }

}
