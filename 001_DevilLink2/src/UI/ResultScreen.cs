/*
 * Shows the end-of-level result for a settled GameResult. Configure stores the heading, score and
 * rewards labels and the three buttons, then hides the screen. Present must come after Configure
 * because it writes to those references without checks. Present fills the texts and shows the
 * rewards label and next button only on victory. It also raises the screen above its siblings and
 * pulses the score and rewards through a ScoreFeedbackVisuals, whose pulses and popups Clear,
 * OnDisable and OnDestroy undo.
 */
using System.Globalization;
using DevilLink2.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class ResultScreen : UIScreen
    {
        private readonly ScoreFeedbackVisuals visuals = new ScoreFeedbackVisuals();

        public int RewardEmphasisCount { get; private set; }

        public Text Heading       { get; private set; }
        public Text ScoreLabel    { get; private set; }
        public Text RewardsLabel  { get; private set; }
        public Button NextButton  { get; private set; }
        public Button RetryButton { get; private set; }
        public Button LobbyButton { get; private set; }
        public GameResult Data    { get; private set; }
        public int PresentationCount { get; private set; }

        public void Configure( Text heading, Text score, Text rewards,
                               Button next, Button retry, Button lobby )
        {
            Heading = heading;
            ScoreLabel = score;
            RewardsLabel = rewards;
            NextButton = next;
            RetryButton = retry;
            LobbyButton = lobby;
            Clear();
        }

        public void Present( GameResult result )
        {
            // Data holds the last shown result, so presenting the same SessionId again does
            // nothing until Clear resets Data to null.
            if( result == null ||
                !result.IsSettled ||
                Data?.SessionId == result.SessionId )
                return;

            Data = result;
            PresentationCount++;

            bool victory = result.Outcome == GameOutcome.Victory;
            Heading.text = victory ? "LEVEL CLEARED" : "TIME UP";
            Heading.text += $"\n{UIManager.ModeName( result.GameMode )} / {result.LevelNumber}";
            Heading.color = victory ? UIBuilder.LightGold : UIBuilder.Hex( "FF8EA0" );
            ScoreLabel.text = $"FINAL SCORE\n{result.FinalScore.ToString( "N0", CultureInfo.InvariantCulture )}";
            RewardsLabel.text =
                victory ?
                $"+{result.CoinReward.ToString( "N0", CultureInfo.InvariantCulture )} COINS  /  " +
                $"+{result.SpinTicketReward} SPIN TICKET" : "";
            // This replaces the reward amounts, but the label is still only shown on victory by
            // the line below.
            if( result.RewardCapacityExceeded )
                RewardsLabel.text = "RESOURCE LIMIT · REWARDS NOT ADDED";
            RewardsLabel.gameObject.SetActive( victory );
            NextButton.gameObject.SetActive( victory );
            NextButton.GetComponentInChildren<Text>( true ).text =
                result.LevelNumber == LevelCatalog.LevelsPerMode ?
                "REPLAY LEVEL 20" : "NEXT LEVEL";
            // Moves the screen to draw over the other children of its parent.
            transform.SetAsLastSibling();
            SetVisible( true );
            // Emphasize only animates labels that are active and enabled, so the pulses start
            // after the rewards label is turned on above. An amount of 0.055 peaks the score at
            // 5.5% larger.
            if( victory )
            {
                visuals.Emphasize( ScoreLabel, 0.055f );
                visuals.Emphasize( RewardsLabel, 0.04f );
                RewardEmphasisCount++;
            }
        }

        public void Clear()
        {
            visuals.Clear();
            Data = null;
            SetVisible( false );
        }

        void OnDisable()
        {
            visuals.Clear();
        }

        void OnDestroy()
        {
            visuals.Dispose();
        }
    }
}
