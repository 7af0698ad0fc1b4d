/*
 * Runs one round of the game as a single shared instance, from the title screen to the
 * leaderboard. Awake loads saved times from a JSON file and plays the title timeline. Update then
 * waits for the first entity to press buttonA, which starts the opening cutscene, and counts
 * elapsed time while isPlaying is set. A winning EndGame stops the clock and plays the ending.
 * ShowFinish then ranks the run, and SubmitScore must come after it because it names and saves the
 * entry that ShowFinish created, then returns to the title.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Cinemachine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System.IO;
using UnityEngine.Playables;

public class MainManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other components, such as Piece, can reach this manager without holding a
    /// reference to it.
    /// </summary>
    public static MainManager Instance;
    /// <summary>
    /// True while the interaction prompt is on screen, so the prompt's visibility is the only
    /// record of this state.
    /// </summary>
    public bool CurrentlyInteractive {
        get {
            return interactionText.gameObject.activeSelf;
        }
    }
    /// <summary>
    /// Both counters redraw the collection text on every assignment, so callers only need to change
    /// the value.
    /// </summary>
    public int TotalCollectAmount {
        get {
            return _totalCollectAmount;
        }
        set {
            _totalCollectAmount = value;
            UpdateCollectionText();
        }
    }
    public int CollectAmount {
        get {
            return _collectAmount;
        }
        set {
            _collectAmount = value;
            UpdateCollectionText();
        }
    }
    public bool isPlaying;
    public List<Entity> entities = new List<Entity>();
    public MainInputActions inputActions;
    public TextMeshProUGUI interactionText;
    public TextMeshProUGUI collectText;
    public TextMeshProUGUI timerText;
    public Image staminaBar;
    public Color regularStaminaColour;
    public Color exhaustedStaminaColour;
    [Header("Other Important")]
    public House mainHouse;
    public GameObject finishContainer;
    public Transform spawnLocation;
    public TMP_InputField finishName;
    public TextMeshProUGUI rankingText;
    public TextMeshProUGUI finishRankText;
    public TextMeshProUGUI finishScoreText;

    private List<Scoring> scorings = new List<Scoring>();

    public PlayableDirector startTimeline;
    public PlayableDirector endingTimeline;
    public PlayableDirector titleTimeline;

    [Header("Runtime")]
    public bool cutscenePlaying;

    private float timer;
    private float previousTime;
    int _collectAmount;
    int _totalCollectAmount;
    string jsonPath;
    Scoring currentScoring;

    public void Awake()
    {
        Instance = this;
        // The leaderboard lives in the platform's persistent data folder, so it survives between
        // sessions.
        jsonPath = Application.persistentDataPath + "/leaderboards.json";
        inputActions = new MainInputActions();
        LoadScores();
        PlayTitle();
    }

    public void Update()
    {
        if (isPlaying)
        {
            timer += Time.deltaTime;
            // The clock text is redrawn only when at least one second has built up since the last
            // redraw, not on every frame.
            if (timer - previousTime >= 1) 
            {
                previousTime = timer;
                timerText.text = GetTime(timer);
            }
        }
        else
        {
            // The title screen waits for buttonA on the first registered entity, and
            // cutscenePlaying stops a second start while the opening cutscene runs.
            if(entities.Count > 0 && entities[0].buttonA && !cutscenePlaying)
            {
                StartCutscene();
            }
        }
    }

    /// <summary>
    /// The damage is attack times power, divided by defence expressed as a fraction of 100, with a
    /// random spread of plus or minus 20 percent. For example, attack 20, power 1.5 and defence 50
    /// give 30 / 0.5 = 60, which becomes 48 to 72 before truncation. The result is always kept
    /// between 1 and 9999.
    /// </summary>
    public int CalculateDamage(Entity attacker, Entity receiver, float power)
    {
        float attack = attacker.m_Attack * power;
        float armor = receiver.m_Defence / 100f;

        int damage = (int)Mathf.Clamp((attack * (1 / armor)) * Random.Range(0.8f, 1.2f), 1, 9999);

        return damage;
    }

    public void UpdateCollectionText()
    {
        string colour = string.Empty;

        // The colour is red below half of the total, orange above half, and green only when the
        // amount is exactly half.
        if (CollectAmount < TotalCollectAmount * 0.5f)
        {
            colour = "<color=red>";
        }
        else if (CollectAmount > TotalCollectAmount * 0.5f)
        {
            colour = "<color=orange>";
        }
        else
        {
            colour = "<color=green>";
        }

        collectText.text = colour + CollectAmount.ToString() + "</color> / " + TotalCollectAmount.ToString();
    }

    public void UpdateStamina(float amount, bool exhausted)
    {
        staminaBar.rectTransform.localScale = new Vector3(amount, 1, 1);
        staminaBar.color = (exhausted ? exhaustedStaminaColour : regularStaminaColour);
    }

    public void ShowInteract(string text)
    {
        interactionText.gameObject.SetActive(true);
        interactionText.text = text;
    }

    public void HideInteract()
    {
        if(interactionText.gameObject.activeSelf)
        {
            interactionText.gameObject.SetActive(false);
        }
    }

    public void StartCutscene()
    {
        cutscenePlaying = true;
        startTimeline.Play();
    }

    public void PlayTitle()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        titleTimeline.Play();

        // Times are sorted in ascending order so the fastest runs are listed first, and the loop
        // shows at most the top ten.
        scorings = scorings.OrderBy(o => o.time).ToList();

        rankingText.text = string.Empty;

        for (int i = 0; i < 10; i++)
        {
            if(scorings.Count > i)
            {
                rankingText.text += (i + 1).ToString() + ". " + scorings[i].name + "\n" + GetTime(scorings[i].time) + "\n";
            }
        }
    }

    public void ExplodeHouse()
    {
        mainHouse.Explode();
    }

    public void StartGame()
    {
        isPlaying = true;
    }

    public void EndGame(bool win)
    {   
        // A call with false changes nothing, so the clock keeps running.
        if(win)
        {
            isPlaying = false;
            mainHouse.Restore();
            endingTimeline.Play();
        }
    }

    public void LoadScores()
    {
        if (File.Exists(jsonPath))
        {
            // When the file exists, its contents replace the in-memory list completely.
            var scoreArray = JsonHelper.FromJson<Scoring>(File.ReadAllText(jsonPath));
            scorings = new List<Scoring>(scoreArray);
        }
        else
        {
            scorings = new List<Scoring>();
        }
    }

    public void ShowFinish()
    {
        finishContainer.SetActive(true);

        // The scores are reloaded from disk before the new run is added, so the ranking is built
        // against the saved leaderboard.
        LoadScores();

        currentScoring = new Scoring();
        currentScoring.time = (int)timer;
        scorings.Add(currentScoring);
        scorings = scorings.OrderBy(o => o.time).ToList();

        int finalRank = 0;

        // The rank is the first position that holds this run's whole-second time, so a run that
        // ties an earlier time takes the better of the two places.
        for (int i = 0; i < scorings.Count; i++)
        {
            if(scorings[i].time == currentScoring.time)
            {
                finalRank = i + 1;
                break;
            }
        }

        finishRankText.text = finalRank.ToString() + "!";
        finishScoreText.text = timerText.text;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void SubmitScore()
    {
        // The entry that ShowFinish added is taken out and added back with its name, so it is
        // saved only once.
        scorings.Remove(currentScoring);

        if (finishName.text.Length > 0)
        {
            currentScoring.name = finishName.text;
        }
        else
        {
            currentScoring.name = "???";
        }

        scorings.Add(currentScoring);

        // The list is written in its current order, and PlayTitle sorts it again when it is
        // displayed.
        string json = JsonHelper.ToJson(scorings.ToArray(), true);
        File.WriteAllText(jsonPath, json);
        finishContainer.SetActive(false);
        cutscenePlaying = false;
        PlayTitle();

        timer = 0;
        previousTime = 0;

        // The player is moved back to the spawn point over a quarter of a second while the timer
        // restarts from zero.
        entities[0].transform.DOMove(spawnLocation.position, 0.25f);
    }

    /// <summary>
    /// For example, 125.7 seconds gives 2 minutes and 5 seconds, shown as "02:05".
    /// </summary>
    public string GetTime(float time)
    {
        int minutes = Mathf.FloorToInt(time / 60F);
        int seconds = Mathf.FloorToInt(time % 60F);
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }
}

[System.Serializable]
public class Scoring
{
    public string name;
    public int time;
}
