/*
 * Turns player presses into flour orders on the server and shows the result on every peer. Below
 * level 3, ServerUse orders sacks at once. From level 3 it records when each player's press began
 * and when it was last heard. A hold reaching HoldForTanker orders the tanker, and on the server
 * Update orders sacks for presses that go unheard past KneadProgress.HoldTimeout. ServerOrder
 * checks the nearest van and the money, spends, dispatches the van and broadcasts the outcome to
 * ResultRpc. ResultRpc starts the sound, text and button and paper timers that Update plays back,
 * along with the beacon and the throttled screen text.
 */
using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.UI;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    // The flour ordering phone. A tap orders plain flour. From level 3 on,
    // a long hold orders the tanker instead. The screen shows the money,
    // the order options and the delivery status. A beacon stays lit while
    // the delivery van is busy.
    public sealed class OrderTerminal : Station
    {
        /// <summary>
        /// Seconds between the first unheld press and a held call that orders the tanker.
        /// </summary>
        public const float HoldForTanker = 1f;

        [SerializeField] private TMP_Text screen;

        private Transform _paper, _btnA;
        private Vector3 _paper0, _btnA0;
        private float _paperT, _btnT, _screenT;
        private GameObject _beacon;
        /// <summary>
        /// Start time of the pending press per client id; an entry exists only until that press has
        /// ordered something.
        /// </summary>
        private readonly Dictionary<ulong, float> _pressAt = new Dictionary<ulong, float>();
        /// <summary>
        /// Last time a use call from each client's press arrived; Update compares it with the hold
        /// timeout to detect a release.
        /// </summary>
        private readonly Dictionary<ulong, float> _lastHeard = new Dictionary<ulong, float>();
        /// <summary>
        /// Scratch list reused by Update, so timed-out presses are removed after the foreach over
        /// _pressAt rather than during it.
        /// </summary>
        private readonly List<ulong> _done = new List<ulong>();

        public override bool WantsHold => true;

        private void Awake()
        {
            // Parts are found by child name, inactive ones included; a missing part leaves its
            // field null and its animation is skipped.
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "anim_paper") _paper = t;
                else if (t.name == "anim_btnA") _btnA = t;
                else if (t.name == "fx_beacon") _beacon = t.gameObject;
            }
            // Rest positions that the button and paper animations offset from.
            if (_paper != null) _paper0 = _paper.localPosition;
            if (_btnA != null) _btnA0 = _btnA.localPosition;
        }

        /// <summary>
        /// Without a ShiftManager these read as level 1 and no upgrades.
        /// </summary>
        private static int Level => ShiftManager.Instance != null ? ShiftManager.Instance.Level.Value : 1;

        private static int Mask =>
            ShiftManager.Instance != null ? ShiftManager.Instance.OwnedUpgrades.Value : 0;

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            if (Level < 2) return Loc.T("Flour orders start at the Big Bakery");
            if (Level < 3)
                return Loc.T("Order flour (E)") + " · " +
                       FlourOrders.Label(FlourOrderKind.Sacks, Mask);
            return Loc.T("Order sacks (E) · tanker (hold E)");
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            ulong who = hands.OwnerClientId;
            float now = Time.time;
            if (!held)
            {
                // From level 3 a press only starts timing the hold.
                if (Level < 3) ServerOrder(FlourOrderKind.Sacks);
                else { _pressAt[who] = now; _lastHeard[who] = now; }
            }
            else if (_pressAt.TryGetValue(who, out float t0))
            {
                // Refreshing the heard time keeps Update from treating this still-held press as
                // released.
                _lastHeard[who] = now;
                if (now - t0 >= HoldForTanker)
                {
                    // Removing the start before ordering makes later held calls of the same press
                    // find no entry, so a long hold orders one tanker: pressed at t=10, the held
                    // call at t=11.0 orders it and the calls after do nothing.
                    _pressAt.Remove(who);
                    ServerOrder(FlourOrderKind.Tanker);
                }
            }
        }

        /// <summary>
        /// Checks in order: a van must exist, then FlourOrders.Check rules on the level, money,
        /// upgrades and the van's busy flag, then the spend; only an Ok result sends the van. Every
        /// outcome is broadcast and returned.
        /// </summary>
        public OrderResult ServerOrder(FlourOrderKind kind)
        {
            var sm = ShiftManager.Instance;
            var van = DeliveryVan.Nearest(transform.position);
            int level = Level, mask = Mask;
            var result = van == null
                ? OrderResult.NoVan
                : FlourOrders.Check(kind, level, sm != null ? sm.Money.Value : 0, mask, van.Busy);
            // The spend can still fail after Check passed; the order is then reported as not
            // enough money and the van is not sent.
            if (result == OrderResult.Ok && !sm.ServerTrySpend(FlourOrders.Price(kind, mask)))
                result = OrderResult.NotEnoughMoney;
            if (result == OrderResult.Ok)
                van.ServerOrder(kind, FlourOrders.Sacks(mask), FlourOrders.Delay(mask));
            // The enum travels as an int and is cast back in ResultRpc.
            ResultRpc((int)result);
            return result;
        }

        [Rpc(SendTo.Everyone)]
        private void ResultRpc(int result)
        {
            var r = (OrderResult)result;
            Vector3 top = transform.position + Vector3.up * 1.6f;
            FloatingText.Show(top, FlourOrders.ResultText(r));
            Audio.Sfx.Play(r == OrderResult.Ok ? SfxId.Ding : SfxId.ErrorBeep, top, 0.6f, 0.05f);
            // Starts a 0.25 s button dip and, on success, the 1.2 s paper timer; Update counts
            // both down.
            _btnT = 0.25f;
            if (r == OrderResult.Ok) _paperT = 1.2f;
        }

        private void Update()
        {
            if (!IsSpawned) return;
            // Server only: a press whose held calls stopped before the tanker threshold counts as
            // let go and orders sacks.
            if (IsServer && _pressAt.Count > 0)
            {
                _done.Clear();
                foreach (var kv in _pressAt)
                    if (Time.time - _lastHeard[kv.Key] > KneadProgress.HoldTimeout) _done.Add(kv.Key);
                foreach (ulong id in _done)
                {
                    _pressAt.Remove(id);
                    ServerOrder(FlourOrderKind.Sacks); // let go early → plain flour
                }
            }
            _btnT = Mathf.Max(0f, _btnT - Time.deltaTime);
            _paperT = Mathf.Max(0f, _paperT - Time.deltaTime);
            if (_btnA != null)
                _btnA.localPosition = _btnA0 + (_btnT > 0f
                    ? new Vector3(0f, -0.011f, 0.004f) : Vector3.zero);
            // The offset is 0.1 × Clamp01(1.2 − _paperT), so a fresh order drops the paper to rest
            // and it rises back over 1.2 s, e.g. 0.05 up at _paperT 0.6.
            if (_paper != null)
                _paper.localPosition = _paper0 + Vector3.up * (0.1f * Mathf.Clamp01(1.2f - _paperT));
            var van = DeliveryVan.Nearest(transform.position);
            bool busy = van != null && van.Busy;
            // The beacon is toggled only when its state differs from the van's busy flag.
            if (_beacon != null && _beacon.activeSelf != busy) _beacon.SetActive(busy);
            _screenT -= Time.deltaTime;
            // The screen text is rebuilt every 0.25 s rather than every frame.
            if (screen != null && _screenT <= 0f)
            {
                _screenT = 0.25f;
                screen.text = ScreenText(Level,
                    ShiftManager.Instance != null ? ShiftManager.Instance.Money.Value : 0, Mask, van);
            }
        }

        /// <summary>
        /// Below level 2 only a notice is shown. Otherwise: money and the sacks line, a tanker line
        /// from level 3, and the delivery card's detail while the van is busy.
        /// </summary>
        public static string ScreenText(int level, int money, int mask, DeliveryVan van)
        {
            if (level < 2) return Loc.T("> FLOUR\nfrom the Big Bakery on");
            string s = Loc.F("> FLOUR  ·  {0} $", money) + "\n[E] " +
                       FlourOrders.Label(FlourOrderKind.Sacks, mask);
            if (level >= 3)
                s += "\n" + Loc.T("[hold E]") + " " + FlourOrders.Label(FlourOrderKind.Tanker, mask);
            if (van != null && van.Busy)
            {
                string d = MachineBoardDetail(van);
                if (d != null) s += "\n> " + d;
            }
            return s;
        }

        // The detail line of the delivery's machine card.
        private static string MachineBoardDetail(DeliveryVan van)
        {
            // The card is matched by its display name; with no match this returns null and
            // ScreenText omits the line.
            foreach (var m in MachineBoard.All)
                if (m.Name == "Flour delivery") return m.Detail;
            return null;
        }
    }
}
