/// <summary>
/// Links a breach id to an assignment id and a location id.
/// </summary>
public class Breach {
	public string id;
	public int assignmentId;
	public string locationId;
}
