/*
 * Enums listing attack owners, body types, challenge levels, backgrounds and bonus kinds used as
 * plain named values elsewhere in the game.
 */
using UnityEngine;

public enum AttackOwner {
    Player,
    Enemy,

}

public enum BodyType {
    Male,
    Female

}

public enum ChallengeLevels {
    Novice,
    Intermediate,
    Veteran,
    Professional,
    Expert,
}

public enum Backgrounds {
    DalRiataBehindBar,
}

public enum BonusType
{
    None,
    Coins,
    Experience,
    EnergyRegeneration,
    ItemFind,
    ExploreDiscount,
    Gems,
    Power,
}
