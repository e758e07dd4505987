// Builds the scene, runs frames and sends the messages of physics and the attack clip.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GlobalGameJam2019;
using GlobalGameJam2019.Manager;
using UnityEngine;
using UnityEngine.AI;

public static class Example
{
    /// <summary>
    /// Seconds per frame for every Engine.Frame call here, so RunUntil's default limit of 30 allows
    /// about 300 frames and a limit of 1 about 10.
    /// </summary>
    public const float FrameTime = 0.1f;

    /// <summary>Sets private serialized fields, as the engine's scene loading does.</summary>
    public static T Set<T>(T target, params object[] namesAndValues)
    {
        // Names and values alternate, so an odd count throws at the missing value. The field is
        // looked up on the runtime type as a private instance field, so a public field, a misspelt
        // name or one declared only on a base class gives null and a NullReferenceException.
        for (var i = 0; i < namesAndValues.Length; i += 2)
        {
            target.GetType().GetField((string) namesAndValues[i], BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(target, namesAndValues[i + 1]);
        }

        return target;
    }

    /// <summary>Runs frames until done holds, for at most the given seconds.</summary>
    public static void RunUntil(Func<bool> done, float seconds = 30)
    {
        // done is checked before each frame, so nothing runs if it already holds; a timeout ends
        // the loop silently, and callers learn of it only from their later checks. With done
        // always false it simply runs seconds / 0.1 frames.
        for (var time = 0f; time < seconds && !done(); time += FrameTime)
        {
            Engine.Frame(FrameTime);
        }
    }

    public static GameObject Box(GameObject parent, string name, float x, float y, float size)
    {
        var box = new GameObject(name);
        box.transform.parent = parent?.transform;
        box.transform.localPosition = new Vector3(x, y, 0);
        box.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        return box;
    }

    /// <summary>Territories with their mark spot 1 above the centre; neighbours lie within 6.</summary>
    public static List<Territory> Map(params (float x, float y, Animal owner)[] places)
    {
        // One manager serves every territory made by this call; its list and neighbour distance
        // are set only after ToList has forced the lazy Select to create them all.
        var manager = new GameObject("TerritoryManager").AddComponent<TerritoryManager>();
        var territories = places.Select(place =>
        {
            var territory = Box(null, "Territory", place.x, place.y, 4);
            territory.tag = "Territory";
            // The mark spot sits 1 above the territory centre, so for a territory at (0, 5) an
            // enemy sent to mark it heads for (0, 6).
            var markSpot = Box(territory, "MarkSpot", 0, 1, 0).transform;
            return Set(territory.AddComponent<Territory>(), "territoryManager", manager, "markSpot", markSpot,
                "ownBy", place.owner);
        }).ToList();
        // With a distance of 6, a territory at (0, 0) has those at (5, 0) and (0, 5) as neighbours
        // but not one at (20, 0).
        Set(manager, "territories", territories, "neighborDistance", 6f);
        return territories;
    }

    /// <summary>The player: 3 health on its body, an AttackHitBox in front.</summary>
    public static (HealthController health, AttackHitBox hitBox) Player(float x, float y)
    {
        // The body collider carries the HealthController, so a hit box entering it finds the
        // health; the player's own hit box sits 1 to the right.
        var player = Box(null, "Player", x, y, 1);
        player.tag = "Player";
        // Health is copied from maxHealth only in Awake, which the engine here runs on the next
        // Engine.Frame; until then Health is 0 and Damage does nothing.
        return (Set(player.AddComponent<HealthController>(), "maxHealth", 3),
            Set(Box(player, "PlayerHitBox", 1, 0, 1).AddComponent<AttackHitBox>(), "damage", 1));
    }

    /// <summary>The enemy prefab, its values overridden by settings (field names and values).</summary>
    public static (Enemy enemy, GameObject alert, GameObject aggro, AttackHitBox hitBox, HealthController health,
        NavMeshAgent agent, Animator animator, SpriteRenderer sprite) EnemyPrefab(float x, float y, Animal animal,
        params object[] settings)
    {
        // The body's 1.5 collider becomes attackBoxCollider2D, the contact area that
        // OnTriggerStay2D reports; damage goes instead to the Health child, whose collider holds
        // the HealthController.
        var body = Box(null, "Enemy", x, y, 1.5f);
        var sprite = body.AddComponent<SpriteRenderer>();
        var enemy = body.AddComponent<Enemy>();
        var (agent, animator) = (body.AddComponent<NavMeshAgent>(), body.AddComponent<Animator>());
        // Alert and aggro areas are squares of 12 and 6 centred on the body, and both count the
        // tags Player and Sheep as threats.
        var (alert, aggro) = (Box(body, "Alert", 0, 0, 12), Box(body, "Aggro", 0, 0, 6));
        var threats = new[] { "Player", "Sheep" };
        var hitBox = Set(Box(body, "AttackHitBox", 1, 0, 1).AddComponent<AttackHitBox>(), "damage", 1);
        var health = Set(Box(body, "Health", 0.2f, 0, 1).AddComponent<HealthController>(), "maxHealth", 2);
        // These defaults are written first, so any settings from the caller replace them, as a
        // test does with wanderingChance 0.
        Set(enemy, "animator", animator, "healthController", health, "rigidbody", body.AddComponent<Rigidbody>(), "agent", agent,
            "animalEnemy", "Sheep", "animalType", animal, "takerChance", 1f, "neutralSpeed", 1f, "circleRadius", 3f,
            "wanderingTimerCheck", 1f, "wanderingChance", 0.5f, "alertSpeed", 2f, "aggroSpeed", 3f,
            "alertThreatDetection", Set(alert.AddComponent<ThreatDetection>(), "threatTags", threats),
            "aggroThreatDetection", Set(aggro.AddComponent<ThreatDetection>(), "threatTags", threats),
            "attackBoxCollider2D", body.GetComponent<BoxCollider2D>(), "attackHitBox", hitBox, "damageBackForce", 250f,
            "backForceTime", 0.5f, "colorFlashTime", 0.1f, "awayDuration", 2f, "awayCircleRadius", 3f, "showLog", true);
        return (Set(enemy, settings), alert, aggro, hitBox, health, agent, animator, sprite);
    }

    public static void Main()
    {
        // Territories 0 and 1 belong to wolves; of map[0]'s neighbours only map[2] at (0, 5) is
        // free, and map[3] at x 20 lies too far to count.
        var map = Map((0, 0, Animal.Wolf), (5, 0, Animal.Wolf), (0, 5, Animal.None), (20, 0, Animal.None));
        var wolf = EnemyPrefab(0, 0, Animal.Wolf);
        var body = wolf.enemy.gameObject;
        var (player, playerHitBox) = Player(20, 20);
        var playerCollider = player.GetComponent<BoxCollider2D>();
        // The home territory is handed over before the first frame, after which the agent heads
        // for map[2]'s mark spot.
        wolf.enemy.Initialize(map[0]);
        wolf.enemy.OnDefeated += () => Console.WriteLine("OnDefeated raised");
        void Show(string step) => Console.WriteLine($"-- {step}: wolf at {body.transform.position}, speed {wolf.agent.speed}, " +
            $"Moving {wolf.animator.GetBool("Moving")}, Attack {wolf.animator.GetBool("Attack")}, agent {(wolf.agent.enabled ?
            wolf.agent.isStopped ? "stopped" : "on" : "off")}, sprite {wolf.sprite.color}, health {wolf.health.Health}, player at " +
            $"{player.transform.position} health {player.Health}, hit box open {wolf.hitBox.BoxCollider2D.enabled}, " +
            $"owners {string.Join(" ", map.Select(territory => territory.OwnBy))}");
        void PlayerHits()
        {
            // Emptying the hit box's set makes each call a new swing; without it the second call
            // would find the wolf's HealthController already in the set and deal nothing.
            playerHitBox.Initialize();
            // Damage 1 against the wolf's maxHealth 2: the first call leaves 1, the second defeats
            // it.
            playerHitBox.gameObject.SendMessage("OnTriggerEnter2D", wolf.health.GetComponent<BoxCollider2D>());
        }

        Console.WriteLine("1. Taker: the wolf walks to the first neighbour that wolves don't own, then wanders");
        Engine.Frame(FrameTime);
        Show("first frame");
        // There is no physics, so arrival is faked: once the wolf passes y 2.5 on its way to (0,
        // 6), the contact with map[2] is sent by hand.
        RunUntil(() => body.transform.position.y >= 2.5f);
        body.SendMessage("OnTriggerEnter2D", map[2].GetComponent<BoxCollider2D>());
        RunUntil(() => map[2].OwnBy == Animal.Wolf);
        Show("taken");
        RunUntil(() => !wolf.animator.GetBool("Moving"));
        Show("wandered");

        Console.WriteLine("2. Alert, Aggro, Attack");
        player.transform.position = body.transform.position + new Vector3(5, 0, 0);
        wolf.alert.SendMessage("OnTriggerEnter2D", playerCollider);
        RunUntil(() => false, 1);
        Show("alert");
        wolf.aggro.SendMessage("OnTriggerEnter2D", playerCollider);
        RunUntil(() => (player.transform.position - body.transform.position).magnitude < 1.2f);
        // Stay, AttackHitStart and two touches come in the order the attack clip's events would;
        // the second touch falls in the same swing and deals nothing, so the player drops from 3
        // to 2.
        body.SendMessage("OnTriggerStay2D", playerCollider);
        body.SendMessage("AttackHitStart");
        wolf.hitBox.gameObject.SendMessage("OnTriggerEnter2D", playerCollider);
        wolf.hitBox.gameObject.SendMessage("OnTriggerEnter2D", playerCollider);
        Show("attack, hit box touched twice");
        body.SendMessage("AttackHitEnd");
        // The player steps 3 to the right, out of contact, before the exit and AttackEnd messages,
        // after which the wolf should go back to chasing.
        player.transform.position += new Vector3(3, 0, 0);
        body.SendMessage("OnTriggerExit2D", playerCollider);
        body.SendMessage("AttackEnd");
        RunUntil(() => false, 0.5f);
        Show("player stepped out");
        wolf.alert.SendMessage("OnTriggerExit2D", playerCollider);
        Show("player left the alert area");

        Console.WriteLine("3. Damaged: the player's hit");
        PlayerHits();
        Show("hit");
        // The end of the knockback shows as the agent being enabled again.
        RunUntil(() => wolf.agent.enabled);
        Show("recovered");

        Console.WriteLine("4. Gizmos");
        body.SendMessage("OnDrawGizmos");

        Console.WriteLine("5. Defeated: the player's last hit");
        PlayerHits();
        Show("last hit");
        RunUntil(() => false, 1);
        Show("running off");
        // Destroy makes the overloaded == report the enemy as null; the 30 second default caps the
        // wait.
        RunUntil(() => wolf.enemy == null);
        Console.WriteLine($"wolf destroyed: {wolf.enemy == null}, sprite alpha {wolf.sprite.color.a}");
    }
}
