/*
 * Receives Cometd channel messages on the client's callback thread and turns each non-empty data
 * payload into a WebMessage. It pushes each one onto a queue shared with the consumer. The queue
 * itself is the lock object, so readers must lock on the same instance before dequeuing.
 */
using UnityEngine;
using System.Collections.Generic;
using Cometd.Client;
using Cometd.Bayeux.Client;
using System;
using Cometd.Common;
using Cometd.Bayeux;

public class WebMessageListener : IClientSessionChannelListener, IMessageListener, IBayeuxListener{

    Queue<WebMessage> sharedMessageQueue;  // Used to pass messages received by callback and main thread.

    public WebMessageListener(Queue<WebMessage> sharedMessageQueue) {
        this.sharedMessageQueue = sharedMessageQueue;
    }

    public  void onMessage(IClientSessionChannel channel, IMessage message) {

        Debug.Log("Dumping message data for channel " + channel.Id + " message " + message.JSON);
        // Messages with null or empty data are dropped without logging an error.
        if(message.Data != null  && message.DataAsDictionary.Count > 0) {
            try {
                WebMessage incomingMessage = new WebMessage(message.DataAsDictionary);
                if(incomingMessage != null) {
                    // Lock on the queue because the consumer reads it from another thread.
                    lock(sharedMessageQueue) {
                        sharedMessageQueue.Enqueue(incomingMessage);
                    }
                }
            } catch (Exception e) {
                Debug.LogError(string.Format("Error parsing data: {0}  {1}", message.Data, e.Message));
            }
        }
        

    }


}
