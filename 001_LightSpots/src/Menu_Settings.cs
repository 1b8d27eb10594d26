/*
 * Runs the options menu for sound, speech, display and graphics. OnEnable switches networking off
 * and fills every control from Settings.instance, Screen.resolutions and QualitySettings. The
 * graphics panel mirrors a quality preset through Settings.GfxSetupByQuality, and Update marks the
 * preset as index 3 whenever a single graphics option is changed. Apply hands the chosen values to
 * Settings and reloads scene 1, while PlayTest writes a sample phrase with the chosen voice to the
 * registry under TowerSpeak.REGROOT.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;
using System.Xml.Serialization;

public class Menu_Settings : MonoBehaviour
{
    public GameObject panel_full;
    public GameObject panel_gfx;

    public GameObject note;

    /// <summary>
    /// One dropdown per monitor slot, but only the first is filled, shown or read.
    /// </summary>
    public Dropdown[] dd_resolutions;

    public Dropdown dd_quality;
    public Toggle chk_fullscreen;
    public Toggle chk_multimonitor;

    //all

    public Slider sld_master;
    public Slider sld_speech;
    public Slider sld_sfx;
    public Slider sld_env;

    public Dropdown dd_speech_gender;
    public Dropdown dd_speech_tone;
    public Dropdown dd_speech_speed;

    /// <summary>
    /// Screen.resolutions as last read; the indices of dd_resolutions[0] refer into this array.
    /// </summary>
    Resolution[] resolutions;

    /// <summary>
    /// Indices into these lists are the values stored in Settings.spc_gender, spc_tone and
    /// spc_speed; the last entry of each is Random, which coSayTest resolves.
    /// </summary>
    string[] speech_genders = { "Prefer Male", "Prefer Female", "Random" };
    string[] speech_tones = { "Deepest", "Deeper", "Normal", "Higher", "Highest", "Random" };
    string[] speech_speeds = { "Slowest", "Slower", "Normal", "Faster", "Fastest", "Random" };

    public string ________________________________;

    //gfx

    public Dropdown dd_gfx_quality;
    public Dropdown dd_gfx_tex;
    public Dropdown dd_gfx_shadow;
    public Dropdown dd_gfx_antialias;
    public Dropdown dd_gfx_bloom;
    public Toggle chk_chrome;
    public Toggle chk_sunshaft;
    public Toggle chk_dof;
    public Toggle chk_reflection;
    public Toggle chk_ssao;

    /// <summary>
    /// Option lists whose indices GfxPanelWriteback stores in the matching Settings fields.
    /// </summary>
    string[] txt_textures = { "Low", "Medium", "High" };
    string[] txt_shadow = { "Off", "Low", "Medium", "High" };
    string[] txt_antialias = { "Off", "FXAA", "SSAA", "DLAA" };
    string[] txt_bloom = { "Off", "Low", "Normal" };

    /// <summary>
    /// Opening the panel reloads its controls from the preset chosen in dd_quality, so the
    /// per-option values come from that preset.
    /// </summary>
    public void SetGFXPanel()
    {
        panel_full.SetActive(false);
        panel_gfx.SetActive(true);

        GfxPanelSetup(dd_quality.value);
    }

    public void SetFullPanel()
    {
        panel_full.SetActive(true);
        panel_gfx.SetActive(false);
    }

    /// <summary>
    /// Replaces all options with the given texts in order, so an option's index is its position in
    /// the array.
    /// </summary>
    void FillDropdown(Dropdown dp, string[] lst)
    {
        dp.options.Clear();

        for (int i = 0; i < lst.Length; i++)
        {
            Dropdown.OptionData d_data = new Dropdown.OptionData();
            d_data.text = lst[i];
            dp.options.Add(d_data);
        }
    }

    /// <summary>
    /// Copies the graphics controls into Settings; Update calls it once any control differs from
    /// Settings, which makes them equal again.
    /// </summary>
    public void GfxPanelWriteback()
    {
        Settings settings = Settings.instance;

        settings.dd_gfx_tex = dd_gfx_tex.value;
        settings.dd_gfx_shadow = dd_gfx_shadow.value;
        settings.dd_gfx_antialias = dd_gfx_antialias.value;
        settings.dd_gfx_bloom = dd_gfx_bloom.value;

        settings.chk_chrome = chk_chrome.isOn;
        settings.chk_sunshaft = chk_sunshaft.isOn;
        settings.chk_dof = chk_dof.isOn;
        settings.chk_reflection = chk_reflection.isOn;
        settings.chk_ssao = chk_ssao.isOn;
    }
    /// <summary>
    /// Order matters: GfxSetupByQuality must fill Settings with the preset before its fields are
    /// read back into the controls, and the -1 assignments make the following ones count as changes
    /// so every caption refreshes.
    /// </summary>
    public void GfxPanelSetup(int quality)
    {
        Settings settings = Settings.instance;

        dd_gfx_quality.value = -1;
        dd_gfx_tex.value = -1;
        dd_gfx_shadow.value = -1;
        dd_gfx_antialias.value = -1;
        dd_gfx_bloom.value = -1;

        dd_gfx_quality.value = quality;
        settings.GfxSetupByQuality(quality);

        dd_gfx_tex.value = settings.dd_gfx_tex;
        dd_gfx_shadow.value = settings.dd_gfx_shadow;
        dd_gfx_antialias.value = settings.dd_gfx_antialias;
        dd_gfx_bloom.value = settings.dd_gfx_bloom;

        chk_chrome.isOn = settings.chk_chrome;
        chk_sunshaft.isOn = settings.chk_sunshaft;
        chk_dof.isOn = settings.chk_dof;
        chk_reflection.isOn = settings.chk_reflection;
        chk_ssao.isOn = settings.chk_ssao;
    }

    public void Apply()
    {
        // Re-read so the selected index is looked up in the current list.
        resolutions = Screen.resolutions;

        Settings.instance.SaveScreenPrefs(false, dd_quality.value, chk_fullscreen.isOn, chk_multimonitor.isOn);

        Settings.instance.ApplySoundPrefs(sld_master.value, sld_speech.value, sld_sfx.value, sld_env.value, dd_speech_gender.value,
                                                            dd_speech_tone.value, dd_speech_speed.value);


        Resources.UnloadUnusedAssets();

        // Only monitor 0 is configured, with the width and height of the entry selected in
        // dd_resolutions[0].
        Settings.instance.ApplyMonitor(0, resolutions[dd_resolutions[0].value].width, resolutions[dd_resolutions[0].value].height);

        // Scene 1 is reloaded after the new prefs are saved.
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Speech test: gender, tone and speed indices map to fixed steps, e.g. tone 3 gives +5 and
    /// speed 0 gives -4.
    /// </summary>
    IEnumerator coSayTest(int igen, int itone, int ispd)
    {
        string gen = "male";

        // Random.Range with int bounds excludes the upper one, so Random gender picks 0 or 1 and
        // Random tone or speed picks 0 to 4.
        if (igen == 2)
        {
            igen = Random.Range(0, 2);
        }

        if (igen == 1)
        {
            gen = "female";
        }

        int tone = 0;

        if (itone == 5)
        {
            itone = Random.Range(0, 5);
        }

        // Index 2 is the neutral step; an index outside 0 to 5 also leaves tone at 0.
        if (itone == 0) { tone = -10; }
        if (itone == 1) { tone = -5; }
        if (itone == 2) { tone = 0; }
        if (itone == 3) { tone = 5; }
        if (itone == 4) { tone = 10; }

        int spd = 0;

        if (ispd == 5)
        {
            ispd = Random.Range(0, 5);
        }

        if (ispd == 0) { spd = -4; }
        if (ispd == 1) { spd = -2; }
        if (ispd == 2) { spd = 0; }
        if (ispd == 3) { spd = 2; }
        // The speed steps are not symmetric: the fastest is +3 while the slowest is -4.
        if (ispd == 4) { spd = 3; }

        int idx = Random.Range(0, 4);

        string say = string.Empty;

        // Volume comes from Settings, not from the sliders, so only applied volumes affect the
        // test; fields are joined by pipes, e.g. volumes 0.5 and 0.8, speed index 2, tone index 3
        // and female give 0.4|0|5|female|Hello! for phrase 1.
        if (idx == 0) { say = string.Empty + Settings.instance.vol_master * Settings.instance.vol_speech + "|" + spd + "|" + tone + "|" + gen + "|" + "Welcome to Tower 3 D!"; }
        else if (idx == 1) { say = string.Empty + Settings.instance.vol_master * Settings.instance.vol_speech + "|" + spd + "|" + tone + "|" + gen + "|" + "Hello!"; }
        else if (idx == 2) { say = string.Empty + Settings.instance.vol_master * Settings.instance.vol_speech + "|" + spd + "|" + tone + "|" + gen + "|" + "Greetings controller!"; }
        else { say = string.Empty + Settings.instance.vol_master * Settings.instance.vol_speech + "|" + spd + "|" + tone + "|" + gen + "|" + "Good day!"; }

        // The phrase is only handed over by writing it to the speakstring value; nothing here
        // speaks it.
        Registry.SetValue(TowerSpeak.REGROOT, "speakstring", say);

        yield return 0;
    }

    public void SayTest(int gen, int tone, int spd)
    {
        StartCoroutine(coSayTest(gen, tone, spd));
    }

    public void PlayTest()
    {
        SayTest(dd_speech_gender.value, dd_speech_tone.value, dd_speech_speed.value);
    }

    void OnEnable()
    {
        // Networking is switched off while options are open.
        NetworkMgr.instance.NetworkDisable();

        SetFullPanel();

        sld_master.value = Settings.instance.vol_master;
        sld_speech.value = Settings.instance.vol_speech;
        sld_sfx.value = Settings.instance.vol_sfx;
        sld_env.value = Settings.instance.vol_env;

        resolutions = Screen.resolutions;

        chk_fullscreen.isOn = Screen.fullScreen;
        // Multi-monitor always starts unchecked, whatever was saved.
        chk_multimonitor.isOn = false;

        // Stays -1 when no listed resolution matches Settings.instance.monitor; the dropdown then
        // keeps the position the -1 assignment gives it.
        int res = -1;

        // Single-monitor block: mon is fixed at 0.
        int mon = 0;
        {
            dd_resolutions[mon].gameObject.SetActive(mon == 0);

            dd_resolutions[mon].options.Clear();

            for (int i = 0; i < resolutions.Length; i++)
            {
                Dropdown.OptionData d_data = new Dropdown.OptionData();

                d_data.text = resolutions[i].ToString();

                if (resolutions[i].width == Settings.instance.monitor.width && resolutions[i].height == Settings.instance.monitor.height)
                {
                    res = i;
                }

                dd_resolutions[mon].options.Add(d_data);
            }

            dd_resolutions[mon].value = -1;

            if (res >= 0)
            {
                dd_resolutions[mon].value = res;
            }
        }

        FillDropdown(dd_quality, QualitySettings.names);
        FillDropdown(dd_gfx_quality, QualitySettings.names);
        FillDropdown(dd_gfx_tex, txt_textures);
        FillDropdown(dd_gfx_shadow, txt_shadow);
        FillDropdown(dd_gfx_antialias, txt_antialias);
        FillDropdown(dd_gfx_bloom, txt_bloom);

        // The current quality level indexes dd_quality directly, since it was filled from
        // QualitySettings.names in order.
        res = QualitySettings.GetQualityLevel();

        dd_quality.value = -1;

        if (res >= 0)
        {
            dd_quality.value = res;
        }

        for (int m = 0; m < dd_resolutions.Length; m++)
        {
            dd_resolutions[m].gameObject.SetActive(m == 0);
        }

        dd_speech_gender.ClearOptions();

        for (int i = 0; i < speech_genders.Length; i++)
        {
            Dropdown.OptionData new_odata = new Dropdown.OptionData();

            new_odata.text = speech_genders[i];
            dd_speech_gender.options.Add(new_odata);
        }

        dd_speech_gender.value = -1;
        // Saved speech choices index straight into the lists above.
        dd_speech_gender.value = Settings.instance.spc_gender;

        dd_speech_tone.ClearOptions();

        for (int i = 0; i < speech_tones.Length; i++)
        {
            Dropdown.OptionData new_odata = new Dropdown.OptionData();

            new_odata.text = speech_tones[i];
            dd_speech_tone.options.Add(new_odata);
        }

        dd_speech_tone.value = -1;
        dd_speech_tone.value = Settings.instance.spc_tone;

        dd_speech_speed.ClearOptions();

        for (int i = 0; i < speech_speeds.Length; i++)
        {
            Dropdown.OptionData new_odata = new Dropdown.OptionData();

            new_odata.text = speech_speeds[i];
            dd_speech_speed.options.Add(new_odata);
        }

        dd_speech_speed.value = -1;
        dd_speech_speed.value = Settings.instance.spc_speed;
    }

    void Update()
    {
        // Two-way sync while the graphics panel is open: a new preset in dd_gfx_quality reloads
        // all controls, and a changed single option forces both quality dropdowns to index 3 and
        // stores the controls in Settings.
        if (panel_gfx.activeInHierarchy)
        {
            Settings settings = Settings.instance;

            if (dd_gfx_quality.value != dd_quality.value)
            {
                dd_quality.value = dd_gfx_quality.value;
                GfxPanelSetup(dd_quality.value);
            }

            if (dd_gfx_antialias.value != settings.dd_gfx_antialias ||
                dd_gfx_tex.value != settings.dd_gfx_tex ||
                dd_gfx_bloom.value != settings.dd_gfx_bloom ||
                dd_gfx_shadow.value != settings.dd_gfx_shadow ||
                chk_chrome.isOn != settings.chk_chrome ||
                chk_dof.isOn != settings.chk_dof ||
                chk_reflection.isOn != settings.chk_reflection ||
                chk_ssao.isOn != settings.chk_ssao ||
                chk_sunshaft.isOn != settings.chk_sunshaft)
            {
                // Trace: changing bloom makes it differ from Settings, so both dropdowns become 3
                // and the writeback copies bloom; next frame nothing differs and the quality
                // values match, so GfxPanelSetup does not run and the edit is kept.
                dd_quality.value = dd_gfx_quality.value = 3;

                GfxPanelWriteback();
            }
        }

        // The note is shown only while the gender dropdown has exactly four child objects.
        note.SetActive(dd_speech_gender.transform.childCount == 4);

        // Re-applied every frame so only the first resolution dropdown is ever visible.
        for (int m = 0; m < dd_resolutions.Length; m++)
        {
            dd_resolutions[m].gameObject.SetActive(m == 0);
        }
    }
}
