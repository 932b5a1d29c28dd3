/*
 * Start menu. It shows each stage's best round from data.xml, or creates the file with zero scores
 * for STAGE1 and STAGE2 when reading fails. Buttons set the static controlType that MousePoint
 * reads in the stages. The Option button toggles fullscreen.
 */
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class StartUI : MonoBehaviour
{
    public enum ControlType
    {
        DualShock4,
        MouseKeyboard
    };

    /// <summary>
    /// Static fields persist across scene loads, so the chosen scheme carries into the stage
    /// scenes.
    /// </summary>
    public static ControlType controlType = ControlType.MouseKeyboard;
    public Text controller;
    public Text[] stages;

    private GameManager.Data[] _datas;

    private void Start()
    {
        try
        {
            using (var fs = new System.IO.FileStream(Application.dataPath + "/data.xml", System.IO.FileMode.Open))
            using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                var serializer = new XmlSerializer(typeof(GameManager.Data[]));
                _datas = (GameManager.Data[])serializer.Deserialize(reader);
            }
        }
        catch
        {
            // Any read failure, such as a missing or malformed file, replaces the records with
            // these defaults and overwrites data.xml. Any earlier scores are lost.
            _datas = new GameManager.Data[2];
            _datas[0].stage = "STAGE1";
            _datas[0].score = 0;
            _datas[1].stage = "STAGE2";
            _datas[1].score = 0;

            using (var fs = new System.IO.FileStream(Application.dataPath + "/data.xml", System.IO.FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(GameManager.Data[]));
                serializer.Serialize(fs, _datas);
            }
        }
        
        // Labels are matched to records by position, so _datas needs at least stages.Length
        // entries. Stage names must equal scene names for GameManager's lookup.
        for (int i = 0; i < stages.Length; i++)
        {
            stages[i].text = $"Max Round: {_datas[i].score}";
        }
    }


    public void OnDualShock4()
    {
        controlType = ControlType.DualShock4;
        controller.text = controlType.ToString();
    }

    public void OnMouseKeyboard()
    {
        controlType = ControlType.MouseKeyboard;
        controller.text = controlType.ToString();
    }

    private void Update()
    {
        if (Input.GetButtonDown("Option"))
        {
            Screen.fullScreen = !Screen.fullScreen;
        }
    }
}
