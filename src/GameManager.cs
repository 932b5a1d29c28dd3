/*
 * Runs rounds of a tank battle. Start loads best-round records from data.xml, lays out a grid of
 * spawn points, and starts GameLoop, which chains the start, play and end coroutines until the
 * player dies. Each round spawns tanks from tankManagers at shuffled grid cells, scales the
 * enemies by _enemyLevel, and unlocks controls while both sides survive. A won round clears tanks
 * and leftover shells and bombs, and stores the round number if it beats the active scene's
 * record. A loss returns to "StartScene".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    public GameObject playerPrefab;
    public GameObject enemyPrefab;
    public float startDelay = 3f;
    public float endDelay = 3f;
    private int _col;
    private float _defaultLunchForce;
    private WaitForSeconds _endWait;
    private bool _isPaused;
    private bool _isPlayerAlive;
    private Vector3[] _spawnPositions;
    private Quaternion[] _spawnRotations;
    private WaitForSeconds _startWait;
    public TankManager[] tankManagers;
    private int _enemyLevel;
    private int _row;
    private int _round;
    public Text messageText;


    /// <summary>
    /// Records are loaded from data.xml with FileMode.Open, so a missing file throws in Start;
    /// StartUI writes the file when it cannot read it.
    /// </summary>
    private Data[] _datas;

    [Serializable]
    public struct Data
    {
        public string stage;
        public int score;
    }

    private void Start()
    {
        _startWait = new WaitForSeconds(startDelay);
        _endWait = new WaitForSeconds(endDelay);
        _col = 5;
        _row = 3;
        _enemyLevel = 2;
        _round = 0;
        _defaultLunchForce = tankManagers[0].defaultLunchForce;
        _isPaused = false;
        // There are 15 cells (5 columns by 3 rows), and cell index = row * _col + column.
        _spawnPositions = new Vector3[_col * _row];
        _spawnRotations = new Quaternion[_col * _row];

        using (var fs = new System.IO.FileStream(Application.dataPath + "/data.xml", System.IO.FileMode.Open))
        using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
        {
            var serializer = new XmlSerializer(typeof(Data[]));
            _datas = (Data[])serializer.Deserialize(reader);
        }

        for (var j = 0; j < _row; j++)
        {
            for (var i = 0; i < _col; i++)
            {
                // x is spaced 33 units apart and z 30 units apart, giving x = -96, -63, -30, 3, 36
                // and z = -25, 5, 35.
                _spawnPositions[j * _col + i] =
                    new Vector3((float)i * 132 / (_col - 1) - 96, 0, (float)j * 60 / (_row - 1) - 25);
                _spawnRotations[j * _col + i] = Quaternion.identity;
            }
        }

        StartCoroutine(GameLoop());
    }

    private IEnumerator GameLoop()
    {
        yield return StartCoroutine(RoundStarting());
        yield return StartCoroutine(RoundPlaying());
        yield return StartCoroutine(RoundEnding());

        if (_isPlayerAlive)
        {
            // GameLoop starts a fresh copy of itself for the next round. _isPlayerAlive is the
            // value RoundEnding has just set.
            StartCoroutine(GameLoop());
        }
        else
        {
            Cursor.visible = true;
            SceneManager.LoadScene("StartScene");
        }
    }

    private IEnumerator RoundStarting()
    {
        // _enemyLevel grows every round and drives the enemy scaling in EnhanceEnemy.
        _round++;
        _enemyLevel++;

        messageText.text = "ROUND " + _round;

        SpawnAllTanks();

        EnhanceEnemy();

        // Tanks stay frozen through the start delay; RoundPlaying enables them.
        DisableTankControl();
        yield return _startWait;
    }

    private void SpawnAllTanks()
    {
        // Sorting on new Guids shuffles the cell indices; idxList[0] becomes the first tank's
        // cell.
        var idxList = Enumerable.Range(0, _spawnPositions.Length)
            .OrderBy(_ => Guid.NewGuid()).ToList();
        // The in-grid neighbours of that cell (left, right, row above, row below) are moved to the
        // end of the list, so later tanks avoid them while other cells remain. For example, cell 7
        // (row 1, column 2) pushes 6, 8, 2 and 12 to the back.
        var targetList = new List<int>();
        if (idxList[0] % _col - 1 >= 0)
        {
            targetList.Add(Mathf.FloorToInt((float)idxList[0] / _col) * _col + idxList[0] % _col - 1);
        }

        if (idxList[0] % _col + 1 < _col)
        {
            targetList.Add(Mathf.FloorToInt((float)idxList[0] / _col) * _col + idxList[0] % _col + 1);
        }

        if (Mathf.FloorToInt((float)idxList[0] / _col) - 1 >= 0)
        {
            targetList.Add((Mathf.FloorToInt((float)idxList[0] / _col) - 1) * _col + idxList[0] % _col);
        }

        if (Mathf.FloorToInt((float)idxList[0] / _col) + 1 < _row)
        {
            targetList.Add((Mathf.FloorToInt((float)idxList[0] / _col) + 1) * _col + idxList[0] % _col);
        }

        foreach (var i in targetList)
        {
            if (i >= 0)
            {
                idxList.RemoveAt(idxList.IndexOf(i));
                idxList.Add(i);
            }
        }

        // The tank count is floor(ln(round + 3)) + 1. That gives 2 tanks from round 1, 3 from
        // round 5 (ln 8 ≈ 2.08) and 4 from round 18 (ln 21 ≈ 3.04). The resize grows the array by
        // one and needs tankManagers[1] to exist.
        if (Mathf.FloorToInt(Mathf.Log(_round + 3)) + 1 != tankManagers.Length)
        {
            // When a tank is added, _enemyLevel resets to 3, and the new manager copies
            // manager[1]'s settings.
            _enemyLevel = 3;
            Array.Resize(ref tankManagers, Mathf.FloorToInt(Mathf.Log(_round + 3)) + 1);
            tankManagers[tankManagers.Length - 1] = new TankManager
            {
                isPlayer = tankManagers[1].isPlayer,
                tankColor = tankManagers[1].tankColor,
                defaultLunchForce = tankManagers[1].defaultLunchForce
            };
        }

        // Tank i spawns at shuffled cell idxList[i]; the previous round's instances were destroyed
        // in RoundEnding.
        for (var i = 0; i < tankManagers.Length; i++)
        {
            var tankPrefab = tankManagers[i].isPlayer ? playerPrefab : enemyPrefab;

            tankManagers[i].instance = Instantiate(tankPrefab, _spawnPositions[idxList[i]], _spawnRotations[idxList[i]]);
            tankManagers[i].Setup();
        }
    }

    /// <summary>
    /// Each enemy is freshly instantiated, so Awake has already reset its base values and the
    /// scaling does not compound between rounds. _enemyLevel has been incremented, or reset to 3 by
    /// SpawnAllTanks, before this runs.
    /// </summary>
    private void EnhanceEnemy()
    {
        foreach (var manager in tankManagers)
        {
            if (!manager.isPlayer)
            {
                // For example, with _enemyLevel = 3 the launch force becomes ln(3)^2 + default,
                // about 1.21 + default.
                manager.enemyMovement.lunchForce =
                    Mathf.Log(_enemyLevel) * Mathf.Log(_enemyLevel) + manager.defaultLunchForce;
                // At level 3, ln 3 × 5 ≈ 5.49 truncates to 5 shots; at level 10 it gives 11. A
                // burst never drops below 2 shots.
                manager.enemyMovement.maxRapidFire =
                    (int)Math.Max(2f, Mathf.Log(_enemyLevel) * manager.enemyMovement.maxRapidFire);
                // At level 3, the interval is 0.2 / 1.1 ≈ 0.182. The Min caps it at 0.2 for lower
                // levels.
                manager.enemyMovement.shotInterval =
                    Mathf.Min(0.2f, Mathf.Pow(1.1f, -_enemyLevel + 2) * manager.enemyMovement.shotInterval);
            }
        }
    }

    private void EnableTankControl()
    {
        foreach (var manager in tankManagers)
        {
            manager.EnableControl();
        }
    }

    private void DisableTankControl()
    {
        foreach (var manager in tankManagers)
        {
            manager.DisableControl();
        }
    }

    private IEnumerator RoundPlaying()
    {
        messageText.text = null;
        Cursor.visible = false;

        EnableTankControl();

        // yield return null still resumes while timeScale is 0, so the Pause button keeps being
        // read and can unpause.
        while (IsPlayerAlive() && IsEnemyAlive())
        {
            if (Input.GetButtonDown("Pause"))
            {
                if (_isPaused)
                {
                    Time.timeScale = 1.0f;
                    messageText.text = null;
                }
                else
                {
                    Time.timeScale = 0.0f;
                    messageText.text = "PAUSED!";
                }

                _isPaused = !_isPaused;
            }

            yield return null;
        }
    }

    /// <summary>
    /// True when any player manager still has an instance; Unity's equality treats destroyed
    /// objects as null.
    /// </summary>
    private bool IsPlayerAlive()
    {
        var result = false;
        foreach (var manager in tankManagers)
        {
            if (manager.isPlayer & (manager.instance != null))
            {
                result = true;
            }
        }

        return result;
    }

    private bool IsEnemyAlive()
    {
        var result = false;
        foreach (var manager in tankManagers)
        {
            if (!manager.isPlayer & (manager.instance != null))
            {
                result = true;
            }
        }

        return result;
    }

    private IEnumerator RoundEnding()
    {
        if (IsPlayerAlive())
        {
            // The record is found by the active scene's name and rewritten only when this round
            // beats the stored score. FileMode.Create replaces the whole file.
            var idx = Array.FindIndex(_datas, stg => stg.stage == SceneManager.GetActiveScene().name);

            if (idx >= 0 && _round > _datas[idx].score)
            {
                _datas[idx].stage = SceneManager.GetActiveScene().name;
                _datas[idx].score = _round;

                using (var fs = new System.IO.FileStream(Application.dataPath + "/data.xml", System.IO.FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(Data[]));
                    serializer.Serialize(fs, _datas);
                }
            }

            // This flag decides whether GameLoop starts another round.
            _isPlayerAlive = true;
            messageText.text =
                $"ROUND {_round} is Over!";

            foreach (var manager in tankManagers)
            {
                Destroy(manager.instance);
            }

            // Gathers up to 999 colliders on the "Default" layer within 1000 units of this object
            // and destroys shells and bombs among them, so none carry into the next round.
            var colliders = GetColliders(out var size, 999, "Default");

            for (var i = 0; i < size; i++)
            {
                if (colliders[i].GetComponent<ShellExplosion>() || colliders[i].GetComponent<BombExplosion>())
                {
                    Destroy(colliders[i].gameObject);
                }
            }
        }
        else
        {
            _isPlayerAlive = false;
            messageText.text = "LOSE!";
        }

        // Both outcomes wait endDelay before GameLoop acts on the result.
        yield return _endWait;
    }

    private Collider[] GetColliders(out int size, int num, params string[] layerNames)
    {
        var results = new Collider[num];
        size = Physics.OverlapSphereNonAlloc(transform.position, 1000f, results, LayerMask.GetMask(layerNames));

        return results;
    }
}
