/*
 * Drives one animal enemy through a state machine of Neutral wandering, territory taking, Alert
 * and Aggro chasing, Attack, Damaged knockback and a Defeated exit. Two ThreatDetection zones and
 * the health controller change state through events subscribed in Start. Trigger callbacks on this
 * object's 2D collider switch into Attack while the aggro target is inside. All movement goes
 * through MoveTo, which takes an offset from the current position, and HasReachedDestination
 * decides arrival. Initialize must supply the home territory before a wolf can enter Taker.
 */
using System;
using System.Collections;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using GlobalGameJam2019.Manager;
using UnityEngine;
using UnityEngine.AI;

namespace GlobalGameJam2019
{
    public class Enemy : GLMonoBehaviour
    {
        [SerializeField, Header("General")] private Animator animator;
        [SerializeField] private HealthController healthController;
        [SerializeField] private Rigidbody rigidbody;

        [SerializeField, Header("AI")] private NavMeshAgent agent;
        /// <summary>
        /// A tag name matched with CompareTag in the trigger callbacks, alongside "Player", to find
        /// targets the enemy may attack.
        /// </summary>
        [SerializeField] private string animalEnemy;
        [SerializeField] private Animal animalType;
        /// <summary>
        /// Probability passed to GLRandom.Bool each time a wolf enters Neutral; when it succeeds
        /// the wolf goes to Taker instead of wandering.
        /// </summary>
        [SerializeField] private float takerChance;

        [SerializeField, Header("Neutral")] private float neutralSpeed;
        [SerializeField, Positive] private float circleRadius;
        [SerializeField, Positive] private float wanderingTimerCheck;
        [SerializeField, Range(0, 1)] private float wanderingChance;
        [SerializeField] private Color wanderingCircleColor = Color.blue;

        [SerializeField, Header("Alert")] private float alertSpeed;
        [SerializeField] private ThreatDetection alertThreatDetection;
        [SerializeField] private Color alertBoxColor = Color.yellow;

        [SerializeField, Header("Aggro")] private float aggroSpeed;
        [SerializeField] private ThreatDetection aggroThreatDetection;
        [SerializeField] private Color aggroBoxColor = Color.red;

        [SerializeField, Header("Attack")] private BoxCollider2D attackBoxCollider2D;
        [SerializeField] private AttackHitBox attackHitBox;
        [SerializeField] private Color attackBoxColor = Color.red;

        [SerializeField, Header("Damage")] private float damageBackForce;
        [SerializeField] private float backForceTime;
        [SerializeField] private float colorFlashTime;

        [SerializeField, Header("Defeat")] private float awayDuration;
        [SerializeField, Positive] private float awayCircleRadius;

        [SerializeField, Header("Debug")] private bool showLog;

        private SpriteRenderer spriteRenderer;

        private StateMachine<EnemyState> stateMachine;
        /// <summary>
        /// Holds an absolute Time.time value, not a countdown; reset to 0 in NeutralStart so the
        /// first roll happens as soon as the destination is reached.
        /// </summary>
        private float wanderingTimerCheckCounter;

        /// <summary>
        /// Target of the Alert state, set by the alert zone; aggroThreat is the separate target
        /// chased in Aggro and attacked in Attack.
        /// </summary>
        private Transform currentThreat;
        private Transform aggroThreat;
        /// <summary>
        /// Set when the aggro target leaves this object's trigger and cleared when it stays inside;
        /// AttackEnd reads it to resume the chase.
        /// </summary>
        private bool targetEscaped;

        public event Action OnDefeated;

        private Territory firstTerritory;
        private Territory targetTerritory;
        /// <summary>Set when no neighbour qualifies, so Neutral does not roll back into Taker.</summary>
        private bool noTerritoryToTake;

        /// <summary>
        /// Both handles are kept so a new hit or defeat can stop the previous knockback and flash
        /// before starting its own.
        /// </summary>
        private Coroutine damageCoroutine;
        private Coroutine colorCoroutine;

        private void OnDrawGizmos()
        {
            // The circle is drawn around the current position because wander points are offsets
            // from wherever the enemy stands.
            DebugExtension.DrawCircle(transform.position, Vector3.forward, wanderingCircleColor, circleRadius);
            DebugExtension.DrawBounds(alertThreatDetection.Bounds, alertBoxColor);
            DebugExtension.DrawBounds(aggroThreatDetection.Bounds, aggroBoxColor);
            DebugExtension.DrawBounds(attackBoxCollider2D.bounds, attackBoxColor);
        }

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Start()
        {
            // Each state gets a start callback, and the moving states also get a per-frame
            // callback; Damaged and Defeated have none, so they stay put until a coroutine, tween
            // or event changes state.
            stateMachine = new StateMachine<EnemyState>();
            stateMachine.AddState(EnemyState.Neutral, NeutralStart, NeutralUpdate);
            stateMachine.AddState(EnemyState.Taker, TakerStart, TakerUpdate);
            stateMachine.AddState(EnemyState.Alert, AlertStart, AlertUpdate);
            stateMachine.AddState(EnemyState.Aggro, AggroStart, AggroUpdate);
            stateMachine.AddState(EnemyState.Attack, AttackStart, AttackUpdate);
            stateMachine.AddState(EnemyState.Damaged, DamageStart);
            stateMachine.AddState(EnemyState.Defeated, DefeatedStart);
            stateMachine.CurrentState = EnemyState.Neutral;

            // The alert and aggro zones drive state from outside Update, so these subscriptions
            // must exist before any threat enters them.
            alertThreatDetection.OnDetected += OnAlertTriggered;
            alertThreatDetection.OnLoose += OnAlertLoosed;
            aggroThreatDetection.OnDetected += OnAggroTriggered;
            aggroThreatDetection.OnLoose += OnAggroLoosed;

            // The hit box starts disabled and is only switched on during the strike window by
            // AttackHitStart.
            attackHitBox.BoxCollider2D.enabled = false;

            healthController.OnDamage += NotifyOnDamage;
            healthController.OnDefeated += NotifyOnDefeated;
        }

        public void Initialize(Territory territory)
        {
            // TakerStart reads this territory, so it must be set before a wolf rolls into Taker.
            firstTerritory = territory;
        }

        private void Update()
        {
            stateMachine.Update();
            // Pins the agent to z = 0 each frame so navigation never moves the sprite off the 2D
            // plane.
            agent.transform.SetZ(0);
        }

        #region Neutral

        private void NeutralStart()
        {
            if (showLog)
            {
                Debug.Log("Neutral");
            }

            agent.speed = neutralSpeed;

            // Only wolves can take territory; other animals always wander.
            if (animalType == Animal.Wolf)
            {
                if (!noTerritoryToTake && GLRandom.Bool(takerChance))
                {
                    stateMachine.CurrentState = EnemyState.Taker;
                    return;
                }
            }

            // The flag blocks just one Taker roll; once cleared, the next entry into Neutral can
            // try again.
            noTerritoryToTake = false;

            wanderingTimerCheckCounter = 0;
            // A random offset inside circleRadius of the current position, because MoveTo adds it
            // to transform.position; with radius 3 the point lies at most 3 units away.
            var wanderingPosition = (Vector3) (UnityEngine.Random.insideUnitCircle * circleRadius);
            MoveTo(wanderingPosition);
        }

        private void NeutralUpdate()
        {
            if (HasReachedDestination())
            {
                animator.SetBool("Moving", false);
                // Example: with wanderingTimerCheck 2 and a failed roll at Time.time 10, the next
                // roll is at 12. A wanderingChance of 0.25 passes about one roll in four.
                if (Time.time >= wanderingTimerCheckCounter)
                {
                    if (GLRandom.Bool(wanderingChance))
                    {
                        // NeutralStart is the only place a wander point is picked, so this
                        // assignment is what sends the enemy somewhere new.
                        stateMachine.CurrentState = EnemyState.Neutral;
                        return;
                    }

                    wanderingTimerCheckCounter = Time.time + wanderingTimerCheck;
                }
            }
        }

        #endregion

        #region Taker
        
        private void TakerStart()
        {
            if (showLog)
            {
                Debug.Log("Taker");
            }

            agent.speed = neutralSpeed;

            // Takes the first neighbour, in the order GetNeighbors returns them, that this animal
            // does not own; the rest are not considered.
            var neighbors = firstTerritory.TerritoryManager.GetNeighbors(firstTerritory);
            var foundTargetPosition = Vector3.zero;
            foreach (Territory neighbor in neighbors)
            {
                if (neighbor.OwnBy != animalType)
                {
                    // Stored as an offset from the agent, matching what MoveTo expects.
                    foundTargetPosition = neighbor.MarkSpot.transform.position - agent.transform.position;
                    targetTerritory = neighbor;
                    break;
                }
            }

            // Zero here means no neighbour qualified, so the wolf falls back to wandering and the
            // flag stops NeutralStart from rolling straight back into Taker.
            if (foundTargetPosition.Equals(Vector3.zero))
            {
                noTerritoryToTake = true;
                stateMachine.CurrentState = EnemyState.Neutral;
                return;
            }
            
            MoveTo(foundTargetPosition);
        }

        private void TakerUpdate()
        {
            if (HasReachedDestination())
            {
                animator.SetBool("Moving", false);
                // Ownership changes only on arrival. Leaving Taker for Alert, Aggro or Damaged on
                // the way leaves targetTerritory untaken.
                targetTerritory.TakeBy(animalType);
                stateMachine.CurrentState = EnemyState.Neutral;
            }
        }

        #endregion

        #region Alert

        private void OnAlertTriggered(Transform newThreat)
        {
            // Aggro outranks Alert, so a new alert threat is ignored while chasing the aggro
            // target.
            if (stateMachine.CurrentState != EnemyState.Aggro)
            {
                stateMachine.CurrentState = EnemyState.Alert;
                currentThreat = newThreat;
            }
        }

        private void OnAlertLoosed(Transform oldThreat)
        {
            // Only losing the specific tracked threat ends the chase; losing some other object in
            // the zone is ignored.
            if (stateMachine.CurrentState == EnemyState.Alert && oldThreat.Equals(currentThreat))
            {
                stateMachine.CurrentState = EnemyState.Neutral;
            }
            else if (stateMachine.CurrentState == EnemyState.Aggro && oldThreat.Equals(aggroThreat))
            {
                stateMachine.CurrentState = EnemyState.Neutral;
            }
        }

        private void AlertStart()
        {
            if (showLog)
            {
                Debug.Log("Alert");
            }

            agent.speed = alertSpeed;
            // Entering Alert drops the aggro target so OnAggroTriggered can accept a new one
            // later.
            aggroThreat = null;
        }

        private void AlertUpdate()
        {
            // Unity's overloaded null check also catches a threat object that has been destroyed,
            // ending the chase.
            if (currentThreat == null)
            {
                stateMachine.CurrentState = EnemyState.Neutral;
                return;
            }

            var threatDirection = currentThreat.position - transform.position;
            // Called every frame so the destination follows the moving threat.
            MoveTo(threatDirection);
        }
        
        #endregion

        #region Aggro

        private void OnAggroTriggered(Transform newThreat)
        {
            // The first aggro target is kept until something clears it, and later detections are
            // ignored.
            if (aggroThreat == null)
            {
                aggroThreat = newThreat;
                stateMachine.CurrentState = EnemyState.Aggro;
            }
        }

        private void OnAggroLoosed(Transform oldThreat)
        {
        }

        private void AggroStart()
        {
            Debug.Log("Aggro");
            agent.speed = aggroSpeed;
        }

        private void AggroUpdate()
        {
            if (aggroThreat == null)
            {
                stateMachine.CurrentState = EnemyState.Neutral;
                return;
            }

            var threatDirection = aggroThreat.position - transform.position;
            MoveTo(threatDirection);
        }

        #endregion

        #region Attack

        private void AttackStart()
        {
            // While knocked back the agent is disabled and cannot be stopped or steered, so the
            // attack is cancelled.
            if (!agent.enabled)
            {
                stateMachine.CurrentState = EnemyState.Neutral;
                return;
            }
            
            if (showLog)
            {
                Debug.Log("Attack");
            }

            // Setting the destination to the current position and stopping the agent holds the
            // enemy in place while the attack animation plays.
            agent.destination = agent.transform.position;
            agent.isStopped = true;
            animator.SetTrigger("Attack");
        }

        private void AttackHitStart()
        {
            // Enables the hit box for the strike window; AttackHitEnd turns it off again.
            attackHitBox.BoxCollider2D.enabled = true;
            attackHitBox.Initialize();
        }

        private void AttackHitEnd()
        {
            attackHitBox.BoxCollider2D.enabled = false;
        }

        private void AttackEnd()
        {
            if (!agent.enabled)
            {
                stateMachine.CurrentState = EnemyState.Neutral;
                return;
            }

            // If the target left the attack trigger during the swing, the chase resumes; otherwise
            // the state stays Attack and OnTriggerStay2D can start another swing.
            if (targetEscaped)
            {
                stateMachine.CurrentState = EnemyState.Aggro;
            }

            // Undoes the stop from AttackStart and clears the trigger so a queued Attack does not
            // replay.
            agent.isStopped = false;
            animator.ResetTrigger("Attack");
        }

        private void AttackUpdate()
        {
            if (currentThreat == null && aggroThreat == null)
            {
                stateMachine.CurrentState = EnemyState.Neutral;
                // The agent is restarted here because AttackEnd, which normally restarts it, may
                // not run once the state has changed.
                agent.isStopped = false;
            }
        }
        #endregion

        #region Damage

        private void NotifyOnDamage()
        {
            stateMachine.CurrentState = EnemyState.Damaged;
        }

        private void DamageStart()
        {
            if (showLog)
            {
                Debug.Log("Enemy Received Damage");
            }

            // Knockback points away from the facing: a sprite flipped to face left (flipX true) is
            // pushed right.
            Vector3 backForceForwardDirection = spriteRenderer.flipX ? Vector2.right : Vector2.left;

            // Animator and agent are switched off so neither overrides the rigidbody while the
            // force plays out.
            animator.enabled = false;
            agent.enabled = false;
            // Velocity is zeroed first so repeated hits give the same push instead of stacking.
            rigidbody.velocity = Vector3.zero;
            rigidbody.AddForce(backForceForwardDirection * damageBackForce);

            // Stops an earlier hit's knockback and flash.
            if (damageCoroutine != null)
            {
                StopCoroutine(damageCoroutine);
                StopCoroutine(colorCoroutine);
            }

            damageCoroutine = StartCoroutine(DamageCoroutine());
            colorCoroutine = StartCoroutine(ColorCoroutine());
        }

        private IEnumerator DamageCoroutine()
        {
                // Once backForceTime has passed, the enemy regains control and returns to Neutral.
                // The flash is stopped and the colour reset, because the flash loop never ends by
                // itself.
                yield return new WaitForSeconds(backForceTime);

                rigidbody.velocity = Vector3.zero;
                agent.enabled = true;
                stateMachine.CurrentState = EnemyState.Neutral;
                animator.enabled = true;
                StopCoroutine(colorCoroutine);
                spriteRenderer.color = Color.white;
        }

        private IEnumerator ColorCoroutine()
        {
            // Loops until stopped. A colorFlashTime of 0.1 gives
            // a 0.2 s red and white cycle.
            while (true)
            {
                spriteRenderer.color = Color.red;
                yield return new WaitForSeconds(colorFlashTime);
                spriteRenderer.color = Color.white;
                yield return new WaitForSeconds(colorFlashTime);
            }
            // ReSharper disable once IteratorNeverReturns
        }
        #endregion

        #region Defeat

        private void NotifyOnDefeated()
        {
            stateMachine.CurrentState = EnemyState.Defeated;
        }

        private void DefeatedStart()
        {
            if (showLog)
            {
                Debug.Log("Defeated");
            }

            // Stops any running knockback, which would otherwise re-enable the agent and switch
            // the state back to Neutral during the exit.
            StopCoroutine(damageCoroutine);
            StopCoroutine(colorCoroutine);

            spriteRenderer.color = Color.white;
            rigidbody.velocity = Vector3.zero;
            agent.enabled = false;
            // Turning off the health, detection and attack objects keeps threats, hits and attacks
            // from changing state during the exit.
            healthController.gameObject.SetActive(false);
            alertThreatDetection.gameObject.SetActive(false);
            aggroThreatDetection.gameObject.SetActive(false);
            attackBoxCollider2D.enabled = false;
            attackHitBox.gameObject.SetActive(false);

            animator.SetBool("Moving", true);
            animator.Play("Run", 0, 0);

            // Picks a random exit offset within awayCircleRadius and faces the sprite toward it.
            var awayDirection = (Vector3) (UnityEngine.Random.insideUnitCircle * awayCircleRadius);
            spriteRenderer.flipX = awayDirection.x < 0;
            var awayEndPosition = agent.transform.position + awayDirection;
            // The position tween runs for half of awayDuration and the fade for all of it. With
            // awayDuration 2, the enemy moves for 1 s and fades from alpha 1 to 0 over 2 s.
            TweenFactory.Tween(null, agent.transform.position, awayEndPosition, awayDuration / 2, TweenScaleFunctions.Linear,
                progress => { agent.transform.position = progress.CurrentValue; });
            TweenFactory.Tween(null, 1f, 0f, awayDuration, TweenScaleFunctions.Linear,
                progress =>
                {
                    var color = spriteRenderer.color;
                    color.a = progress.CurrentValue;
                    spriteRenderer.color = color;
                },
                completion =>
                {
                    // The defeat event fires only after the fade finishes, and the agent's
                    // GameObject is then destroyed.
                    OnDefeated?.Invoke();
                    Destroy(agent.gameObject);
                });
        }

        #endregion

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Territory"))
            {
                if (showLog)
                {
                    Debug.Log("Territory");
                }
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Fires on every physics step while a matching collider stays inside, so Attack is
            // requested again each step while the aggro target is in range.
            if (other.CompareTag("Player") || other.CompareTag(animalEnemy))
            {
                if (other.transform.Equals(aggroThreat))
                {
                    targetEscaped = false;
                    stateMachine.CurrentState = EnemyState.Attack;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag("Player") || other.CompareTag(animalEnemy))
            {
                if (other.transform.Equals(aggroThreat))
                {
                    targetEscaped = true;
                }
            }
        }

        private void MoveTo(Vector3 direction)
        {
            animator.SetBool("Moving", true);
            // Example: for an offset of (-3, 1) the sprite flips, and a hit box at local x 0.5
            // moves to -0.5. Mathf.Sign returns 1 for 0, so a zero x faces right.
            spriteRenderer.flipX = direction.x < 0;
            attackHitBox.transform.SetLocalX(
                Mathf.Abs(attackHitBox.transform.localPosition.x) * Mathf.Sign(direction.x));
            healthController.transform.SetLocalX(
                Mathf.Abs(healthController.transform.localPosition.x) * Mathf.Sign(direction.x));
            // Facing still updates while the agent is disabled, but no destination is set.
            if (agent.enabled)
            {
                agent.SetDestination(transform.position + direction);
            }
        }
        private bool HasReachedDestination()
        {
            if (!agent.enabled)
            {
                return false;
            }

            if (agent.pathPending)
            {
                return false;
            }

            // Arrival requires being within stopping distance and, while a path exists, a full
            // stop. A disabled agent or a pending path never counts as arrived.
            if (agent.remainingDistance <= agent.stoppingDistance)
            {
                if (agent.hasPath)
                {
                    return agent.velocity.sqrMagnitude == 0f;
                }

                return true;
            }

            return false;
        }
    }
}
