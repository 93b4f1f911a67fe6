/*
 * Cometd client extension that stamps every outgoing meta message except the handshake with the
 * player's character id and auth token in its ext block. It marks outgoing data messages as
 * successful and accepts all incoming messages unchanged.
 */
using UnityEngine;
using Cometd;
using Cometd.Client;
using Cometd.Bayeux.Client;

using Cometd.Bayeux;
using Cometd.Common;

public class CharacterIdExtension : IExtension{

    public CharacterIdExtension(){
    }

    bool IExtension.rcv(IClientSession session, IMutableMessage message){
        return true;
    }

    bool IExtension.rcvMeta(IClientSession session, IMutableMessage message){
        return true;
    }

    bool IExtension.send(IClientSession session, IMutableMessage message){
        message.Successful = true;
        Debug.LogWarning("Message Sending, successful = "+message.Successful);
        return true;
    }

    bool IExtension.sendMeta(IClientSession session, IMutableMessage message){
        
        // The handshake goes out without the character id and token.
        if(message.Channel == "/meta/handshake" ){
            return true;
        }

        //Check if message is handshake and ignore it
        
        message.getExt(true)["character_id"] = PlayerManager.Instance.CharacterID;
        message.getExt(true)["authToken"] = WebRequestManager.Instance.AuthToken;
        return true;
    }

}
