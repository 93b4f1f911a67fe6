/*
 * Plain data record for a chat room: name, index, chatters, capacity.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatRoom
{
	public string name;
	public int index;
	public List<int> chatters;
	public int capacity;
}
