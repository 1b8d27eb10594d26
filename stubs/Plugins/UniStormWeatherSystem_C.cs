// Stand-in for the UniStorm weather system: the sun, the time of day and the weather type the scripts set and read.
using UnityEngine;

/// <summary>
/// Weather types are numbers as the scripts use them: 1 foggy, 2 and 11 rainy, 3 and 12 stormy,
/// 4 and 6 clear. rainSound_vol follows the current type; the sun follows startTime.
/// </summary>
public class UniStormWeatherSystem_C : MonoBehaviour
{
    public static UniStormWeatherSystem_C instance;

    public Light sun;

    /// <summary>
    /// Time of day as a fraction of the day: 0.5 is noon.
    /// </summary>
    public float startTime;

    public bool staticWeather;
    public int weatherForecaster;
    public int forceWeatherChange;
    public float rainSound_vol;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Switches to the forced weather type at once.
    /// </summary>
    public void InstantWeather()
    {
        weatherForecaster = forceWeatherChange;
        Update();
    }

    void Update()
    {
        switch (weatherForecaster)
        {
            case 2:
            case 11:
                rainSound_vol = 0.5f;
                break;
            case 3:
            case 12:
                rainSound_vol = 1f;
                break;
            default:
                rainSound_vol = 0f;
                break;
        }

        // Up at 6:00, highest at noon, down at 18:00.
        float h = Mathf.Sin((startTime - 0.25f) * 2f * Mathf.PI);
        sun.intensity = h > 0f ? h : 0f;
    }
}
