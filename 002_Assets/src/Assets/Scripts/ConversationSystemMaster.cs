/*
 * Holds the shape of conversation data: constants describing a tab-separated source layout with
 * quoted values and '#' comment lines, a column order, and nested Questioning, QuestioningStep and
 * QuestioningOption classes. A Questioning groups numbered steps, each step has a speaker's
 * response and a list of answer options, and each option carries the command that runs when it is
 * chosen plus an optional bribe and reward.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConversationSystemMaster : MonoBehaviour {
    private const char COLUMN_SEPARATER = '\t';
    private const char VALUE_START_CHARACTER = '"';
    private const char VALUE_END_CHARACTER = '"';
    private const char COMMENT_CHARACTER = '#';

    public const string PLAYER_CHARACTER_CODE = "PC";

    public static ConversationSystemMaster Instance;

    public TextAsset conversationSourceText;
    public List<Questioning> questioningMasterList;
	
    public bool printErrorsForConversation = true;

    /// <summary>
    /// Declared order gives each column its index, so reordering members changes which column each
    /// name refers to.
    /// </summary>
    private enum FileColumns {
        Questioning,
        AssociatedMystery,
        AssociatedCase,
        AssociatedAssignment,
        Character,
        Description,
        SpeechOption,
        Speaker,
        Response,
        Questions,
        Result,
        Bribe,
        Reward
    }

#region Data Structures
    [System.Serializable]
    public class Questioning {
        public string identifier;
        public int associatedMystery;
        public int associatedCase;
        public int associatedAssignment;
        public string character;
        public int startLine;
        public int endLine;
        /// <summary>
        /// Steps are kept both keyed by their number and in a plain list.
        /// </summary>
        public Dictionary<int, QuestioningStep> questioningSeries = new Dictionary<int, QuestioningStep>();
        public List <QuestioningStep> questioningList = new List<QuestioningStep>();
    }

    [System.Serializable]
    public class QuestioningStep {
        public int identifier;
        public string speaker;
        public string response;
        public List <QuestioningOption> questions = new List<QuestioningOption>();
    }

    [System.Serializable]
    public class QuestioningOption {
        public string question;
        /// <summary>
        /// ConversationSystem passes this string on as a command, such as "goOption_3" to jump to
        /// step 3 or "completeQuestion" to end.
        /// </summary>
        public string result;
        public string bribe;
        public string reward;

        /// <summary>
        /// A null and an empty string both count as no bribe; hasReward applies the same rule.
        /// </summary>
        public bool hasBribe() {
            return bribe != null && bribe.Length > 0;
        }

        public bool hasReward() {
            return reward != null && reward.Length > 0;
        }
    }
#endregion Data Structures
}
