/*
 * One line of a questioning exchange: speaker, expression, response and the question options
 * offered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class QuestioningStep {
	public int identifier;
	public string speaker;
	public string expression;
	public string response;
	public BaseCharacter myChar;
	
	public List<QuestioningOption> questions = new List<QuestioningOption>();

}
