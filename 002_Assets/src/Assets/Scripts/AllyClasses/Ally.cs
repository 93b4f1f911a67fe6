/*
 * Represents one hireable ally. It can be built in four ways: as a randomly generated area spawn,
 * from a story Character, from a Friend, or from a saved dictionary or JSON string. ToDict writes
 * back out the keys that the dictionary constructor reads. The ally's power or bonus comes from
 * one of three sources: an explicit override on a story character, a stored override key, or the
 * per-type, per-level table from DefinitionLoader. Timing methods compare startTime and
 * lastGrantTime against the current server time, using the durations held by AllyManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class Ally
{
    [VELTAVIK.VELTAVIKData]
    public BonusType bonus;
    [VELTAVIK.VELTAVIKData]
    public int bonusAmount;
    /// <summary>
    /// Seconds between power grants. TimeUntilPowerGranted adds it to lastGrantTime. Overrides use
    /// AllyManager's idleAllyTime; table-driven allies use the table's recharge.
    /// </summary>
    public uint bonusRecharge;
    public string displayName;
    [VELTAVIK.VELTAVIKData]
    public string name;
    public int coinCost;
    public string hireText;
    public string idleText;
    private int reputation;
    private Room room;
    public bool isStoryCharacter;
    public bool isSpawned;
    /// <summary>
    /// Server time, in seconds, at which the ally was hired. IsActive, getIdleTimeLeft and
    /// getActiveTimeLeft all measure from it.
    /// </summary>
    public uint startTime;
    public int quantityGranted;
    public uint lastGrantTime;
    /// <summary>
    /// Set only when a story Character supplied its own power or bonus, or when one was loaded from
    /// a saved key. When set, ToDict writes the key and the dictionary constructor branches on it,
    /// so the override survives a save and reload.
    /// </summary>
    private string powerOverride;
    private string bonusOverride;
    public FaeType type;
    public int level;

    public AllyFaePower allyFaePower { get; private set; }
    public Item power { get; private set; }
    public CharacterConfiguration config { get; private set; }

    /// <summary>
    /// Random area spawn. The appearance and fae type come from the character builder, and the
    /// power, bonus, recharge and cost come from the definition table for that type and level. The
    /// result is marked spawned and not a story character.
    /// </summary>
    public Ally(string nameOfSpawn, FaeType[] selectableFaeTypes, int minLevel, int maxLevel)
    {
        config = CharacterManager.Instance.Builder.BuildRandomCharacter(selectableFaeTypes);
        displayName = config.name;
        name = nameOfSpawn;
        type = config.faeType;
        // The integer overload of Random.Range excludes its max, so minLevel 3 and maxLevel 7
        // yield levels 3 to 6.
        level = UnityEngine.Random.Range(minLevel, maxLevel);
        allyFaePower = DefinitionLoader.Instance.GetAllyFaePower(type, level);
        // An empty power name in the table means the ally has no item power and relies on its
        // bonus instead.
        power = string.IsNullOrEmpty(allyFaePower.power) ? null : DefinitionLoader.Instance.GetItem(allyFaePower.power, true);
        bonus = allyFaePower.bonus;
        bonusAmount = (int)allyFaePower.parameter;
        bonusRecharge = (uint)allyFaePower.recharge;
        coinCost = allyFaePower.cost;
        isStoryCharacter = false;
        isSpawned = true;
    }

    /// <summary>
    /// Builds an ally from a story Character. An explicit power wins over an explicit bonus, and
    /// both win over the table lookup. Only the two override branches record powerOverride or
    /// bonusOverride.
    /// </summary>
    public Ally(Character allyChar)
    {
        coinCost = allyChar.coinCost.HasValue ? allyChar.coinCost.Value : 0;
        reputation = allyChar.getReputation();
        room = allyChar.getRoom();
        displayName = allyChar.displayName;
        name = allyChar.name;
        hireText = allyChar.hireText;
        idleText = allyChar.idleText;
        type = allyChar.type;
        level = allyChar.level;
        if (allyChar.power != null)
        {
            power = allyChar.power;
            bonusAmount = allyChar.bonusAmount;
            powerOverride = allyChar.power.name;
            bonusRecharge = AllyManager.Instance.idleAllyTime;
        }
        else if (allyChar.bonus != BonusType.None)
        {
            bonus = allyChar.bonus;
            bonusAmount = allyChar.bonusAmount;
            bonusOverride = allyChar.bonus.ToString();
            bonusRecharge = AllyManager.Instance.idleAllyTime;
        }
        else
        {
            // This fallback tolerates a missing table entry, in which case power, bonusAmount and
            // bonusRecharge stay at their defaults.
            allyFaePower = DefinitionLoader.Instance.GetAllyFaePower(type, level);
            if (allyFaePower != null)
            {
                power = string.IsNullOrEmpty(allyFaePower.power) ? null : DefinitionLoader.Instance.GetItem(allyFaePower.power, true);
                bonusAmount = (int)allyFaePower.parameter;
                bonusRecharge = (uint)allyFaePower.recharge;
            }
        }
        isStoryCharacter = true;
        isSpawned = false;
    }

    public Ally(Character allyChar, uint start) : this(allyChar)
    {
        startTime = start;
        quantityGranted = 0;
    }

    /// <summary>
    /// Friend ally: the name is the friend's character id as text. Everything else about the power
    /// is taken from the table using the friend's level.
    /// </summary>
    public Ally(Friend friend)
    {
        name = friend.characterId.ToString();
        config = friend.characterConfig;
        displayName = config != null ? config.name : name;
        level = friend.GetLevel();
        // Without a configuration, the type defaults to Succubus, and that default drives the
        // table lookup on the next line.
        type = config != null ? config.faeType : FaeType.Succubus;
        allyFaePower = DefinitionLoader.Instance.GetAllyFaePower(type, level);
        power = string.IsNullOrEmpty(allyFaePower.power) ? null : DefinitionLoader.Instance.GetItem(allyFaePower.power, true);
        bonus = allyFaePower.bonus;
        bonusAmount = (int)allyFaePower.parameter;
        bonusRecharge = (uint)allyFaePower.recharge;
        coinCost = allyFaePower.cost;
        isStoryCharacter = false;
        isSpawned = false;
    }

    public Ally(Friend friend, uint start) : this(friend)
    {
        startTime = start;
        quantityGranted = 0;
    }

    /// <summary>
    /// Parses the JSON into a dictionary and defers to the dictionary constructor, so both paths
    /// read the same keys.
    /// </summary>
    public Ally(string jSON) : this(JsonMapper.ToObject<Dictionary<string, object>>(jSON))
    {
    }

    /// <summary>
    /// Restores an ally from the shape produced by ToDict. The keys displayName, name, coinCost,
    /// hireText, idleText, type, level, isStoryCharacter, isSpawned and startTime are read
    /// unconditionally. The presence of powerOverride or bonusOverride selects how the power is
    /// restored.
    /// </summary>
    public Ally(Dictionary<string, object> jObj)
    {
        if (jObj.ContainsKey("config"))
        {
            config = new CharacterConfiguration(jObj["config"] as string);
        }
        displayName = (string)jObj["displayName"];
        name = (string)jObj["name"];
        coinCost = (int)jObj["coinCost"];
        hireText = (string)jObj["hireText"];
        idleText = (string)jObj["idleText"];
        type = (FaeType)Enum.Parse(typeof(FaeType), (string)jObj["type"]);
        level = (int)jObj["level"];
        if (jObj.ContainsKey("powerOverride"))
        {
            powerOverride = (string)jObj["powerOverride"];
            power = DefinitionLoader.Instance.GetItem(powerOverride, true);
            bonusAmount = (int)jObj["bonusAmount"];
            quantityGranted = (int)jObj["quantityGranted"];
            // Parsed from the value's string form, so this works whatever numeric type the stored
            // value carries.
            lastGrantTime = uint.Parse(jObj["lastGrantTime"].ToString());
            bonusRecharge = AllyManager.Instance.idleAllyTime;
        }
        else if (jObj.ContainsKey("bonusOverride"))
        {
            bonusOverride = (string)jObj["bonusOverride"];
            bonus = (BonusType)Enum.Parse(typeof(BonusType), (string)jObj["bonus"]);
            bonusAmount = (int)jObj["bonusAmount"];
            bonusRecharge = AllyManager.Instance.idleAllyTime;
        }
        else
        {
            // No override was stored, so the bonus, cost, amount and recharge are recomputed from
            // the current table rather than read from the save.
            allyFaePower = DefinitionLoader.Instance.GetAllyFaePower(type, level);
            bonus = allyFaePower.bonus;
            coinCost = allyFaePower.cost;
            // Grant counters are read back only for a power ally with no bonus. These keys are
            // written by ToDict only when power is non-null.
            if (bonus == BonusType.None && !string.IsNullOrEmpty(allyFaePower.power))
            {
                power = DefinitionLoader.Instance.GetItem(allyFaePower.power, true);
                quantityGranted = (int)jObj["quantityGranted"];
                lastGrantTime = uint.Parse(jObj["lastGrantTime"].ToString());
            }
            bonusAmount = (int)allyFaePower.parameter;
            bonusRecharge = (uint)allyFaePower.recharge;
        }
        isStoryCharacter = (bool)jObj["isStoryCharacter"];
        isSpawned = (bool)jObj["isSpawned"];
        startTime = uint.Parse(jObj["startTime"].ToString());
    }

    public Room getRoom()
    {
        return room;
    }

    public int getReputation()
    {
        return reputation;
    }

    /// <summary>
    /// Produces the save form. config is included only when present. The override keys are mutually
    /// exclusive, and powerOverride takes precedence, as it does in the dictionary constructor.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
        var dict = new Dictionary<string, object>();
        if (config != null)
        {
            dict["config"] = config.ToString();
        }
        dict["displayName"] = displayName;
        dict["name"] = name;
        dict["coinCost"] = coinCost;
        dict["hireText"] = hireText;
        dict["idleText"] = idleText;
        dict["type"] = type.ToString();
        dict["level"] = level;
        if (!string.IsNullOrEmpty(powerOverride))
        {
            dict["powerOverride"] = powerOverride;
            dict["power"] = power.name;
            dict["bonusAmount"] = bonusAmount;
        }
        else if (!string.IsNullOrEmpty(bonusOverride))
        {
            dict["bonusOverride"] = bonusOverride;
            dict["bonus"] = bonus.ToString();
            dict["bonusAmount"] = bonusAmount;
        }
        // Grant bookkeeping is saved for any ally with a power, whether it came from an override
        // or from the table.
        if (power != null)
        {
            dict["quantityGranted"] = quantityGranted;
            dict["lastGrantTime"] = lastGrantTime;
        }
        dict["isStoryCharacter"] = isStoryCharacter;
        dict["isSpawned"] = isSpawned;
        dict["startTime"] = startTime;
        return dict;
    }

    public string ToJSON()
    {
        return JsonMapper.ToJson(ToDict());
    }

    /// <summary>
    /// Story characters count as active indefinitely. Every other ally is active for activeAllyTime
    /// seconds after startTime.
    /// </summary>
    public bool IsActive
    {
        get { return isStoryCharacter || getActiveTimeLeft() > TimeSpan.Zero; }
    }

    public TimeSpan getIdleTimeLeft()
    {
        uint endTime = startTime + AllyManager.Instance.idleAllyTime;
        uint now = TimeManager.Instance.getCurrentServerTime();
        // The long cast lets the result go negative once the idle period has passed. For example,
        // start 1000, idle 172800 and now 200000 give -26200 seconds.
        return TimeSpan.FromSeconds((long)endTime - now);
    }

    public TimeSpan getActiveTimeLeft()
    {
        uint endTime = startTime + AllyManager.Instance.activeAllyTime;
        uint now = TimeManager.Instance.getCurrentServerTime();
        // Clamped at zero. For example, start 1000, active 86400 and now 90000 give 0 rather than
        // a negative span, which keeps IsActive's comparison simple.
        return TimeSpan.FromSeconds(endTime > now ? endTime - now : 0u);
    }

    /// <summary>
    /// Only story characters have an icon, looked up through their Character definition by name.
    /// All other allies return null.
    /// </summary>
    public Texture2D GetIcon()
    {
        if (isStoryCharacter)
        {
            Character character = DefinitionLoader.Instance.GetCharacterInstance(name, true);
            if (character != null)
            {
                return character.GetIcon();
            }
        }
        return null;
    }

    /// <summary>
    /// Identity used across the manager: story flag, spawned flag and name must all match. Level,
    /// power and timing are ignored.
    /// </summary>
    public bool IsEquivalent(Ally other)
    {
        return isStoryCharacter == other.isStoryCharacter && isSpawned == other.isSpawned && name == other.name;
    }

    public string GetFaeTypeDisplayName()
    {
        return DefinitionLoader.IdentifierStringToDisplayName(type.ToString());
    }

    /// <summary>
    /// Adds bonusAmount copies of the power item to the inventory and stamps lastGrantTime with
    /// server time. It also flags the manager's ally list as changed so listeners refresh. It does
    /// nothing when there is no power.
    /// </summary>
    public void GrantPower()
    {
        if (power != null)
        {
            if (AllyManager.Instance != null)
            {
                AllyManager.Instance.HasAllyListChanged = true;
            }
            InventoryManager.Instance.AddItem(power, bonusAmount, false);
            lastGrantTime = TimeManager.Instance.getCurrentServerTime();
        }
    }

    public long TimeUntilPowerGranted()
    {
        if (power != null)
        {
            // Seconds remaining until the next grant, negative when overdue. For example,
            // lastGrantTime 1000, recharge 3600 and now 4000 give 600.
            return (long)lastGrantTime + bonusRecharge - (long)TimeManager.Instance.getCurrentServerTime();
        }
        Debug.LogError("should not be calling this function on an ally that does not have a power!");
        return 0L;
    }
}
