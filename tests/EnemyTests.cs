/*
 * Tests the enemy, the hit box and the territory neighbours on the stub engine: each test builds
 * its objects with Example's helpers, advances time with Engine.Frame or RunUntil and sends
 * contact and clip messages by hand. The engine keeps GameObject.All, Engine.Coroutines and
 * Time.time in statics shared by all tests, so parallel runs are disabled and objects left by one
 * test keep updating in later ones. Because Health is filled only by Awake, each test runs a frame
 * before dealing damage.
 */
using System;
using System.IO;
using System.Linq;
using GlobalGameJam2019;
using UnityEngine;
using Xunit;
using static Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EnemyTests
{
    /// <summary>
    /// Everything written to the console while action runs is returned, including Debug.Log and
    /// Gizmos line output, and the previous writer is put back afterwards.
    /// </summary>
    private static string Output(Action action)
    {
        var (output, console) = (new StringWriter(), Console.Out);
        Console.SetOut(output);
        action();
        Console.SetOut(console);
        return output.ToString();
    }

    /// <summary>
    /// A tagged 1x1 collider with no HealthController, standing for a threat or for something that
    /// is not one.
    /// </summary>
    private static BoxCollider2D Collider(string tag, float x = 0)
    {
        var box = Box(null, tag, x, 0, 1);
        box.tag = tag;
        return box.GetComponent<BoxCollider2D>();
    }

    [Fact]
    public void NeutralWalksToAPointInTheCircleThenRollsForAnother()
    {
        // wanderingChance 0 keeps the enemy from rolling a new point, so the first one holds until
        // the chance is raised; an enemy of Animal.None with no territory is expected to wander
        // within circleRadius 3 of (10, 0) at neutral speed 1.
        var (enemy, _, _, _, _, agent, animator, _) = EnemyPrefab(10, 0, Animal.None, "wanderingChance", 0f);
        Engine.Frame(FrameTime);
        var point = agent.destination;
        Assert.True((point - new Vector3(10, 0, 0)).magnitude <= 3 && animator.GetBool("Moving") && agent.speed == 1);
        // Six seconds at speed 1 cover 6 units, more than the 3 that can lie between the enemy and
        // any point in the circle, so it must have arrived and stopped.
        RunUntil(() => false, 6);
        Assert.True(point == enemy.transform.position && !animator.GetBool("Moving"));
        Set(enemy, "wanderingChance", 1f);
        // With chance 1 the roll always succeeds, since Random.value stays below 1, and 1.1 s
        // covers one wanderingTimerCheck of 1 s.
        RunUntil(() => false, 1.1f);
        Assert.NotEqual(point, agent.destination);
    }

    [Fact]
    public void TakerTakesEachNeighbourItsAnimalDoesNotOwnThenWanders()
    {
        // In list order, the neighbours of (0, 0) within 6 are (5, 0), (0, 5) and (-5, 0); only
        // the last two are free, so their mark spots (0, 6) and (-5, 1) are visited in that order,
        // and (20, 0) stays unowned.
        var map = Map((0, 0, Animal.Wolf), (5, 0, Animal.Wolf), (0, 5, Animal.None), (-5, 0, Animal.None), (20, 0, Animal.None));
        var (wolf, _, _, _, _, agent, _, _) = EnemyPrefab(0, 0, Animal.Wolf);
        wolf.Initialize(map[0]);
        EnemyPrefab(0, 0, Animal.None).enemy.Initialize(map[0]);
        Engine.Frame(FrameTime);
        Assert.Equal(new Vector3(0, 6, 0), agent.destination);
        // With showLog on, the wolf's log on touching map[2] is expected to name the Territory.
        Assert.Contains("Territory", Output(() => wolf.gameObject.SendMessage("OnTriggerEnter2D", map[2].GetComponent<BoxCollider2D>())));
        RunUntil(() => map[2].OwnBy == Animal.Wolf);
        Assert.Equal(new Vector3(-5, 1, 0), agent.destination);
        RunUntil(() => map[3].OwnBy == Animal.Wolf);
        Assert.True((agent.destination - wolf.transform.position).magnitude <= 3);
        Assert.Equal(new[] { Animal.Wolf, Animal.Wolf, Animal.Wolf, Animal.Wolf, Animal.None }, map.Select(t => t.OwnBy));
    }

    [Fact]
    public void AlertFollowsTheThreatUntilItLeavesOrIsDestroyed()
    {
        var wolf = EnemyPrefab(0, 0, Animal.None);
        var player = Collider("Player", 4);
        Engine.Frame(FrameTime);
        // Rock is not a threat tag, so the enemy keeps its neutral speed of 1.
        wolf.alert.SendMessage("OnTriggerEnter2D", Collider("Rock"));
        Engine.Frame(FrameTime);
        Assert.Equal(1f, wolf.agent.speed);
        wolf.alert.SendMessage("OnTriggerEnter2D", player);
        // Losing a Sheep it never followed must not end the alert on the player: speed stays at
        // alertSpeed 2 and the destination stays on the player.
        wolf.alert.SendMessage("OnTriggerExit2D", Collider("Sheep"));
        Engine.Frame(FrameTime);
        Assert.True(wolf.agent.speed == 2 && (wolf.agent.destination - player.transform.position).magnitude < 0.01f);
        // The exit takes effect at once, with no frame in between, and the enemy is back at
        // neutral speed.
        wolf.alert.SendMessage("OnTriggerExit2D", player);
        Assert.Equal(1f, wolf.agent.speed);
        wolf.alert.SendMessage("OnTriggerEnter2D", player);
        // Destroying the followed threat, with no exit message, also ends the alert after one
        // frame.
        UnityEngine.Object.Destroy(player.gameObject);
        Engine.Frame(FrameTime);
        Assert.Equal(1f, wolf.agent.speed);
    }

    [Fact]
    public void AggroChasesTheThreatAndAnAlertDoesNotReplaceTheChase()
    {
        var wolf = EnemyPrefab(0, 0, Animal.None);
        var player = Collider("Player", 2);
        Engine.Frame(FrameTime);
        wolf.aggro.SendMessage("OnTriggerEnter2D", player);
        // A second threat in the alert area does not pull the enemy off its chase: the destination
        // stays on the player at (2, 0) and the speed at aggroSpeed 3.
        wolf.alert.SendMessage("OnTriggerEnter2D", Collider("Player", -4));
        Engine.Frame(FrameTime);
        Assert.True(wolf.agent.speed == 3 && (wolf.agent.destination - player.transform.position).magnitude < 0.01f);
        // An alert exit of the chased player ends the chase as well, back to speed 1.
        wolf.alert.SendMessage("OnTriggerExit2D", player);
        Assert.Equal(1f, wolf.agent.speed);
    }

    [Fact]
    public void AttackStopsSwingsOnceASwingAndResumesTheChase()
    {
        var wolf = EnemyPrefab(0, 0, Animal.None);
        var body = wolf.enemy.gameObject;
        var (player, _) = Player(1, 0);
        var collider = player.GetComponent<BoxCollider2D>();
        Engine.Frame(FrameTime);
        wolf.aggro.SendMessage("OnTriggerEnter2D", collider);
        // Contact with a non-threat starts no attack.
        body.SendMessage("OnTriggerStay2D", Collider("Rock", 1));
        Assert.False(wolf.agent.isStopped || wolf.animator.GetBool("Attack"));
        body.SendMessage("OnTriggerStay2D", collider);
        Assert.True(wolf.agent.isStopped && wolf.animator.GetBool("Attack") && !wolf.hitBox.BoxCollider2D.enabled);
        // Each AttackHitStart starts a new swing, so health falls by exactly 1 per swing, from 3
        // to 2 to 1, while the second touch within a swing deals nothing.
        for (var swing = 1; swing <= 2; swing++)
        {
            body.SendMessage("AttackHitStart");
            Assert.True(wolf.hitBox.BoxCollider2D.enabled);
            wolf.hitBox.gameObject.SendMessage("OnTriggerEnter2D", collider);
            wolf.hitBox.gameObject.SendMessage("OnTriggerEnter2D", collider);
            Assert.Equal(3 - swing, player.Health);
            body.SendMessage("AttackHitEnd");
            Assert.False(wolf.hitBox.BoxCollider2D.enabled);
        }

        body.SendMessage("OnTriggerExit2D", collider);
        body.SendMessage("AttackEnd");
        Engine.Frame(FrameTime);
        // After the exit and AttackEnd, one frame is enough to resume the chase at aggroSpeed 3,
        // with the agent moving again.
        Assert.False(wolf.agent.isStopped || wolf.animator.GetBool("Attack") || wolf.agent.speed != 3);
        Assert.True((wolf.agent.destination - player.transform.position).magnitude < 0.01f);
    }

    [Fact]
    public void DamageKnocksBackAndFlashesThenWanders()
    {
        var wolf = EnemyPrefab(0, 0, Animal.None);
        // maxHealth is changed before the first frame because Awake copies it into Health then; 4
        // lets the enemy survive the three hits below.
        Set(wolf.health, "maxHealth", 4);
        Engine.Frame(FrameTime);
        // away is the sign of the knockback direction that the test expects from the sprite's
        // facing.
        var (start, away) = (wolf.enemy.transform.position.x, wolf.sprite.flipX ? 1 : -1);
        wolf.health.Damage(1);
        Assert.True(!wolf.agent.enabled && !wolf.animator.enabled && wolf.sprite.color == Color.red);
        RunUntil(() => wolf.agent.enabled);
        // A force of 250 becomes a velocity of 5 in this Rigidbody (250 × 0.02); over
        // backForceTime 0.5 s that is 2.5 units, hence the check for more than 2.
        Assert.True((wolf.enemy.transform.position.x - start) * away > 2);
        Assert.True(wolf.agent.enabled && wolf.animator.enabled && wolf.animator.GetBool("Moving") && wolf.sprite.color == Color.white);
        wolf.health.Damage(1);
        RunUntil(() => false, 0.3f);
        wolf.health.Damage(1);
        // The third hit lands 0.3 s into the second knockback; 0.4 s later, 0.7 s after the second
        // hit and past backForceTime 0.5, the agent is still off, so a new hit restarts the
        // knockback.
        RunUntil(() => false, 0.4f);
        Assert.False(wolf.agent.enabled);
        // The loop ends early only if the agent comes back while the sprite is still red; ending
        // on white shows the flash is over by the time the enemy recovers.
        RunUntil(() => wolf.agent.enabled && wolf.sprite.color == Color.red, 2);
        Assert.Equal(Color.white, wolf.sprite.color);
    }

    [Fact]
    public void DefeatSwitchesOffRunsOffFadesAndRaisesOnDefeated()
    {
        var wolf = EnemyPrefab(0, 0, Animal.None);
        var (defeated, unheard) = (0, EnemyPrefab(5, 0, Animal.None));
        wolf.enemy.OnDefeated += () => defeated++;
        Engine.Frame(FrameTime);
        // This enemy is defeated with no OnDefeated listener, and the last check expects it
        // destroyed too.
        unheard.health.Damage(2);
        wolf.health.Damage(1);
        wolf.health.Damage(1);
        // The defeating hit raises OnDamage as well, yet the sprite is expected to stay white
        // rather than flash.
        Assert.Equal(Color.white, wolf.sprite.color);
        Assert.False(wolf.health.gameObject.activeSelf || wolf.alert.activeSelf || wolf.aggro.activeSelf);
        Assert.False(wolf.hitBox.gameObject.activeSelf || wolf.enemy.GetComponent<BoxCollider2D>().enabled);
        // At 1.9 s, just short of awayDuration 2, the enemy is still fading and OnDefeated has not
        // been raised.
        RunUntil(() => false, 1.9f);
        Assert.True(wolf.sprite.color.a > 0 && defeated == 0);
        // A hit after defeat is ignored, since HealthController returns early once Health is 0.
        wolf.health.Damage(1);
        RunUntil(() => false, 0.3f);
        Assert.True(wolf.sprite.color.a == 0 && defeated == 1 && wolf.enemy == null && unheard.enemy == null);
    }

    [Fact]
    public void GizmosDrawTheCircleAndTheThreeBoxes()
    {
        // The enemy at (1, 2) draws a circle of 16 lines and three boxes of 12 edges each, one in
        // yellow and two in red.
        var lines = Output(() => EnemyPrefab(1, 2, Animal.None).enemy.gameObject.SendMessage("OnDrawGizmos"))
            .Split('\n');
        Assert.Equal(16, lines.Count(line => line.EndsWith(Color.blue.ToString())));
        Assert.Equal(12, lines.Count(line => line.EndsWith(Color.yellow.ToString())));
        Assert.Equal(24, lines.Count(line => line.EndsWith(Color.red.ToString())));
        // The 17th line, the first after the circle, starts at the alert box's minimum corner: (1,
        // 2) minus half of 12 gives (-5, -4, 0).
        Assert.StartsWith("Gizmos line (-5.00, -4.00, 0.00)", lines[16]);
    }

    [Fact]
    public void NeighborsLieWithinTheDistanceInListOrderWithoutTheTerritoryItself()
    {
        // (0, 7) lies 7 away and is left out; (-6, 0) lies exactly 6 away and counts because the
        // comparison is <=; map[0] itself is excluded.
        var map = Map((0, 0, Animal.None), (0, 7, Animal.None), (0, 5, Animal.None), (-6, 0, Animal.None), (4, 0, Animal.None));
        Assert.Equal(new[] { map[2], map[3], map[4] }, map[0].TerritoryManager.GetNeighbors(map[0]));
    }
}
