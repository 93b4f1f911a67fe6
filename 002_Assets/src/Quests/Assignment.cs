/*
 * One assignment quest inside a Case, with intro and outro speakers, texts, objectives and the ids
 * of the assignments it unlocks. ToString builds a tabbed debug dump and appends Quest's own
 * ToString at the end.
 */
using System.Collections.Generic;
using VELTAVIK;

public class Assignment : Quest {
	public Case parentCase;
	[VELTAVIKDataAttribute]
	public string title;
	
	public BaseCharacter intro_giver;
	public Expression intro_expression;
	public BaseCharacter outro_giver;
	public Expression outro_expression;
	
	public string introText;
	public string outroText;
	public string tipText;
	
	public Objective primaryObjective;
	public Objective secondaryObjective;
	
	public List<Objective> objectives = new List<Objective>();
	
	public List<int> assignmentUnlocks = new List<int>();
		
	public override string ToString() {
		string assyString = string.Empty;
		assyString += "Assignment ---- ID: " + id;
		// A case with no parent mystery is reported as "Grind".
		assyString += "\n\tParent Case: " + parentCase.id + " which is part of mystery: " + (parentCase.parentMystery == null ? "Grind" :  parentCase.parentMystery.id.ToString());
		// The parent case, both givers, both expressions and the primary objective are
		// dereferenced without checks, so they must be set before calling; only secondaryObjective
		// may be null.
		assyString += "\n\tIntro Giver: " + intro_giver.GetBaseName();
		assyString += "\n\t\tExpression: " + intro_expression.ToString();
		assyString += "\n\tOutro Giver: " + outro_giver.GetBaseName();
		assyString += "\n\t\tExpression: " + outro_expression.ToString();
		
		assyString += "\n\tIntro Text: " + introText;
		assyString += "\n\tOutro Text: " + outroText;
		assyString += "\n\tTip Text: " + tipText;
		
		assyString +="\n\tPrimary Objective: ";
		assyString += primaryObjective.ToString();

		if( secondaryObjective != null ) {
			assyString += "\n\tSecondary Objective: ";
			assyString += secondaryObjective.ToString();
		}
		
		assyString += "\n\tAssignment Unlocks";
		foreach( int assyID in assignmentUnlocks ) {
			assyString += "\n\t\tID: " + assyID;
		}

		assyString += base.ToString();
		return assyString;
	}
}
