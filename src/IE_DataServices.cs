using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BayatGames.SaveGameFree;
public class IE_DataServices : MonoBehaviour
{
    public static string s_ApiUri = "http://dev.game-services.example/standalone/api/";
    public static string s_EduKey = "YOUR_EDU_KEY";
    public static string s_RegisterKey = "xdqfj";
    public static string s_LoginKey = "jpqkv";
    public static string s_LevelDataKey = "gqhni";

    public static string s_InGameKey = "InGame";

    public static string s_InternetCheck = "ping";
    public const string s_GameID = "5";
    public const string s_PP_GameName = "dg_ds_";
    public const string s_PP_PlayerID = "PID";
    public const string s_PP_RegisterDone = "rD";
    public const string s_PP_LogData = "lD";
    public const string s_PP_LevelResultData = "dg_lfD";

    [Serializable]
    public class RegisterData
    {
        public string e;
    }

    [Serializable]
    public class LogData
    {
        public int date;
        public int pID;
        public int count;
        public int duration;

        public LogData(LogData copy)
        {
            date = copy.date;
            pID = copy.pID;
            count = copy.count;
            duration = copy.duration;
        }

        public LogData(int dt, int p = 0, int c = 0, int d = 0)
        {
            date = dt;
            pID = p;
            count = c;
            duration = d;
        }
    }

    private float f_LastStepTime = 0;

    public int i_IntervalTime;

    public bool b_InternetAvailable = false;

    public List<LogData> _LogData = new List<LogData>();
    public List<LevelResultData> _LevelResultData = new List<LevelResultData>();

    // FIELDS
    private bool b_RegisterDone;

    public int i_PlayerID = -1;
    public static IE_DataServices instance;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        if (SaveGame.Exists(s_PP_GameName))
        {
            i_PlayerID = SaveGame.Load<int>(s_PP_GameName + s_PP_PlayerID, -1);
            b_RegisterDone = SaveGame.Load<bool>(s_PP_GameName + s_PP_RegisterDone, false);
            _LogData = SaveGame.Load<List<LogData>>(s_PP_GameName + s_PP_LogData, new List<LogData>());
            _LevelResultData = SaveGame.Load<List<LevelResultData>>(s_PP_GameName + s_PP_LevelResultData, new List<LevelResultData>());
        }
        else
        {
            SaveGame.Save(s_PP_GameName, "0");
        }

        if (!b_RegisterDone)
        {
            StartCoroutine(CO_SendRegister(1));
        }
        else
        {
            StartCoroutine(CO_SendLevelResults(-1, false));
            VO_StartPolling(1);
        }
    }

    void VO_SendLogin(LogData data)
    {
        if (data.pID < 0)
        {
            data.pID = i_PlayerID;
        }
        string parameters = "a=" + s_GameID + "&b=" + data.pID + "&c=" + data.date + "&d=" + data.count + "&e=" + data.duration;
        NetworkProxy np = new NetworkProxy();
        StartCoroutine(np.GetResponseFromRequest(s_LoginKey, parameters));
    }

    public void PVO_SendLevelResult(int levelID, bool fail)
    {
        if (!b_RegisterDone)
        {
            _LevelResultData.Add(new LevelResultData(levelID, fail));
            SaveGame.Save<List<LevelResultData>>(s_PP_GameName + s_PP_LevelResultData, _LevelResultData);
        }
        else
        {
            StartCoroutine(CO_SendLevelResults(levelID, fail));
        }
    }

    void VO_SendLevelResult(LevelResultData data, int count)
    {
        string desc = data.b_Fail ? "LevelFail: " + data.levelID : "LevelSuccess: " + data.levelID;
        if (!data.b_Fail)
            count = 1;
        string parameters = "a=" + s_GameID + "&b=" + i_PlayerID + "&c=" + ReturnDate(DateTime.Now) + "&d=" + desc + "&e=" + count;
        NetworkProxy np = new NetworkProxy();
        StartCoroutine(np.GetResponseFromRequest(s_LevelDataKey, parameters));
    }

    IEnumerator CO_SendLevelResults(int levelID, bool fail)
    {
        // If Level ID is -1, dont include it in the list.
        if (levelID > -1)
        {
            _LevelResultData.Add(new LevelResultData(levelID, fail));
            SaveGame.Save<List<LevelResultData>>(s_PP_GameName + s_PP_LevelResultData, _LevelResultData);
        }
        yield return StartCoroutine(CO_InternetCheck());

        if (b_InternetAvailable)
        {
            if (_LevelResultData.Count > 0)
            {
                LevelResultData resultData = _LevelResultData[0];
                int statCount = 1;
                for (int i = 1; i < _LevelResultData.Count; i++)
                {
                    if (resultData.levelID == _LevelResultData[i].levelID && resultData.b_Fail == _LevelResultData[i].b_Fail)
                    {
                        statCount++;
                    }
                    else
                    {
                        VO_SendLevelResult(resultData, statCount);
                        statCount = 1;
                        resultData = _LevelResultData[i];
                    }
                }

                VO_SendLevelResult(resultData, statCount);
                _LevelResultData.Clear();
                SaveGame.Save<List<LevelResultData>>(s_PP_GameName + s_PP_LevelResultData, _LevelResultData);

            }
        }
    }

    int ReturnDate(DateTime date)
    {
        int month = date.Month;
        int day = date.Day;

        string s = date.Year.ToString();
        if (month < 10)
            s += "0" + month;
        else
        {
            s += month;
        }
        if (day < 10)
            s += "0" + day;
        else
        {
            s += day;
        }

        int value = -1;
        int.TryParse(s, out value);
        return value;

    }

    void VO_StartPolling(int c)
    {
        StartCoroutine(CO_PollLogins(c));
    }

    public IEnumerator CO_InternetCheck()
    {
        NetworkProxy np = new NetworkProxy();
        StartCoroutine(np.GetResponseFromRequest(s_InternetCheck, string.Empty));

        while (np.GetJsonResponse() == null)
            yield return null;

        if (np.GetJsonResponse() == "OK")
        {
            b_InternetAvailable = true;
        }
        else
        {
            b_InternetAvailable = false;
            Debug.Log("No Net Connection");
        }
    }

    IEnumerator CO_SendRegister(int c)
    {

        yield return StartCoroutine(CO_InternetCheck());

        if (!b_InternetAvailable)
        {
            VO_StartPolling(c);
            yield break;
        }

        string deviceType = "2";

#if UNITY_EDITOR
        deviceType = "1";
#endif
        string parameters = "a=" + s_GameID + "&b=" + SystemInfo.deviceUniqueIdentifier + "&c=" + SystemInfo.deviceModel + " " + SystemInfo.operatingSystem + "&d=" + deviceType;

        NetworkProxy np = new NetworkProxy();
        StartCoroutine(np.GetResponseFromRequest(s_RegisterKey, parameters));

        while (np.GetJsonResponse() == null)
            yield return null;

        RegisterData data = JsonUtility.FromJson<RegisterData>(np.GetJsonResponse());
        if (!int.TryParse(data.e, out i_PlayerID))
            i_PlayerID = -1;
        if (i_PlayerID < 0)
        {
            Debug.LogError("Player ID Couldnt be Parsed!");
            yield break;
        }

        SaveGame.Save(s_PP_GameName + s_PP_PlayerID, i_PlayerID);
        b_RegisterDone = true;
        SaveGame.Save(s_PP_GameName + s_PP_RegisterDone, b_RegisterDone);

        yield return null;

        VO_StartPolling(c);

    }

    IEnumerator CO_PollLogins(int cCount)
    {
        float timeCounter = 0;
        int dTime = 0;

        while (true)
        {
            yield return StartCoroutine(CO_InternetCheck());

            LogData logData = new LogData(ReturnDate(DateTime.Now), i_PlayerID, cCount, dTime);
            cCount = 0;
            dTime = i_IntervalTime;

            _LogData.Add(logData);
            SaveGame.Save(s_PP_GameName + s_PP_LogData, _LogData);

            f_LastStepTime = Time.time;

            if (b_InternetAvailable)
            {
                if (b_RegisterDone)
                {

                    if (_LogData.Count > 0)
                    {
                        LogData data = new LogData(_LogData[0]);
                        for (int i = 1; i < _LogData.Count; i++)
                        {
                            if (_LogData[i].date == data.date)
                            {
                                data.count += _LogData[i].count;
                                data.duration += _LogData[i].duration;

                            }
                            else
                            {

                                VO_SendLogin(data);
                                data = new LogData(_LogData[i]);
                            }

                        }

                        VO_SendLogin(data);
                    }
                    _LogData.Clear();
                    SaveGame.Save(s_PP_GameName + s_PP_LogData, _LogData);
                }
                else
                {
                    StartCoroutine(CO_SendRegister(0));
                    yield break;
                }
            }
            else
            {
                Debug.Log("Net Not Available");
            }

            while (timeCounter < i_IntervalTime)
            {
                timeCounter += Time.deltaTime;
                yield return null;
            }

            timeCounter = 0;
            yield return null;

        }

    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void OnApplicationQuit()
    {
        LogData logData = new LogData(ReturnDate(DateTime.Now), i_PlayerID, 0, (int)(Time.time - f_LastStepTime));

        _LogData.Add(logData);
        SaveGame.Save(s_PP_GameName + s_PP_LogData, _LogData);
    }

    public class LevelResultData
    {
        public int levelID;
        public bool b_Fail;

        public LevelResultData(int id, bool fail)
        {
            levelID = id;
            b_Fail = fail;
        }
    }
}
