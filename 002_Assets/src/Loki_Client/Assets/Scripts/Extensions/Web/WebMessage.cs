/*
 * Converts between a loosely typed dictionary, such as parsed JSON, and a typed message carrying a
 * type name, sender and recipient ids, uuid, timestamp and string contents. The constructor reads
 * each known key only when present, so absent keys keep their defaults. A wrongly typed value is
 * logged and stops the filling, leaving a partly built object instead of throwing. GetDictionary
 * turns the message back into a dictionary, writing all six keys even when they are null.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class WebMessage {

    public string messageType;
    public Dictionary<string, string> contents;
    public int from;
    public int to;
    public string uuid;
    public string timestamp;

    public WebMessage() {
    }

    public WebMessage(IDictionary<string, System.Object> data) {
        try {
            if(data.ContainsKey("messageType")) {
                messageType = (string)data["messageType"];
            }
            if(data.ContainsKey("from")) {
                // Unboxing needs an exact boxed int, so a value stored as long or double throws
                // InvalidCastException, which the handler below catches.
                from = (int)data["from"];
            }

            if(data.ContainsKey("to")) {
                to = (int)data["to"];
            }

            if(data.ContainsKey("uuid")) {
                uuid = (string)data["uuid"];
            }

            if(data.ContainsKey("timestamp")) {
                timestamp = (string)data["timestamp"];
            }
            if(data.ContainsKey("contents")) {
                contents = new Dictionary<string, string>();
                Dictionary<string, System.Object> _contents = (Dictionary<string, System.Object>)data["contents"];
                foreach(KeyValuePair<string, System.Object> kv in _contents) {
                    // Every content value must already be a string; a non-string value throws
                    // mid-loop, leaving contents partly filled.
                    contents.Add(kv.Key, (string)kv.Value);
                }
            }
        } catch(KeyNotFoundException kne) {
            Debug.LogError("Failed to create WebMessage: " + kne);
        } catch(InvalidCastException ice) {
            Debug.LogError("Failed to create WebMessage: " + ice);
        }
    }

    public void SetMessageType(WebMessageType type) {
        messageType = type.ToString();
    }

    public WebMessageType GetMessageType() {
        // Enum.Parse throws when messageType is null or is not a member name of WebMessageType.
        return (WebMessageType) Enum.Parse(typeof(WebMessageType), messageType);
    }

    public Dictionary<string, System.Object> GetDictionary() {
        Dictionary<string, System.Object> newDic = new Dictionary<string, System.Object>();
        newDic.Add("messageType", messageType);
        newDic.Add("from", from);
        newDic.Add("to", to);
        newDic.Add("uuid", uuid);
        newDic.Add("timestamp", timestamp);
        // The contents dictionary is stored by reference, so later edits to it show up in the
        // returned dictionary.
        newDic.Add("contents", contents);
        return newDic;
    }

}
