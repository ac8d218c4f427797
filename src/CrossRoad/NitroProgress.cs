/*
 * Drives the nitro HUD: handlers for static PlayerTraffic events are added in Awake and play short
 * DOTween effects, while Update polls the shared nitro amount every frame to fill a row of bar
 * objects. A near miss projects the vehicle's recorded midpoint to screen space and flies a fuel
 * icon from there to the nitro container; large nitro gains fly one from the cistern icon. Fuel
 * icons and near-miss banners come from fixed pools by taking the first inactive object, so the
 * effect is skipped when every pooled object is busy.
 */
namespace CrossRoad
{
    using DG.Tweening;
    using System.Collections.Generic;
    using UnityEngine;

    public class NitroProgress : MonoBehaviour
    {
        public List<GameObject> bars;
        public float nitroTarget;
        public float currentNitro;
        public int index;
        public Transform moreNitro;
        public Transform nitroContainer;
        public Transform glow;
        private bool nitroFull;
        public List<GameObject> nitroFuel;
        public List<GameObject> nearMissesBanners;
        public Transform rage;
        public Transform mode;

        public RectTransform canvas;
        public Camera camera;

        private Vector3 ui_position;

        private bool isFull;

        /// <summary>
        /// The events are static, so a handler left attached would keep calling into this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            PlayerTraffic.OnNitroAdded -= OnNitroAdded;
            PlayerTraffic.OnNitroStateChanged -= PlayerTraffic_OnNitroStateChanged;
            PlayerTraffic.OnNearMiss -= PlayerTraffic_OnNearMiss;
        }

        private void Awake()
        {
            PlayerTraffic.OnNitroAdded += OnNitroAdded;
            PlayerTraffic.OnNitroStateChanged += PlayerTraffic_OnNitroStateChanged;
            PlayerTraffic.OnNearMiss += PlayerTraffic_OnNearMiss;
            // Pooled and pop-up objects start hidden; their animations activate them and hide them
            // again when finished.
            moreNitro.gameObject.SetActive(false);
            nitroFuel.ForEach(x => x.SetActive(false));
            rage.gameObject.SetActive(false);
            mode.gameObject.SetActive(false);
        }

        private void PlayerTraffic_OnNearMiss(Vehicle vehicle)
        {
            // Screen-space position of the midpoint that Vehicle.TryNearMiss stored between the
            // two cars.
            ui_position = Camera.main.WorldToScreenPoint(vehicle.nearMissPosition);
            FuelAnimation(ui_position);

            var miss = nearMissesBanners.Find(x => !x.activeInHierarchy);

            if (miss != null)
            {
                miss.SetActive(true);
                miss.transform.position = ui_position;
                miss.transform.localScale = Vector3.zero;

                // Pops the banner up over 0.2 s, holds it for 0.2 s more, then returns it to the
                // pool by deactivating it.
                miss.transform.DOScale(0.06f, 0.2f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    GameCore.Host.Execute(gameObject, 0.2f, () =>
                    {
                        miss.SetActive(false);
                    });
                });
            }
        }

        private void NitroNotFull()
        {
            nitroContainer.DOKill();
            nitroContainer.DOScale(1, 0.2f);
        }

        private void NitroFull()
        {
            nitroContainer.DOKill();
            nitroContainer.DOScale(0.8f, 0.2f).SetLoops(1000, LoopType.Yoyo);
        }

        private void OnNitroAdded(int amount, bool full)
        {
            // Near misses add exactly 2 (see Vehicle.TryNearMiss), so only larger additions show
            // the cistern pop-up.
            if (amount > 2)
            {
                MoreNitroCisternAnimation();
                FuelAnimation(moreNitro.transform.position);
            }
        }

        private void PlayerTraffic_OnNitroStateChanged(bool nitroOn)
        {
            if (nitroOn)
            {
                rage.gameObject.SetActive(true);
                // Killing earlier tweens lets a repeated activation restart cleanly: snap below
                // the canvas, rise to centre in 0.3 s, wait, then leave upward; the mode banner
                // mirrors this from above.
                rage.DOKill();
                rage.DOLocalMoveY(-canvas.sizeDelta.y, 0);

                rage.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutQuart);
                rage.DOLocalMoveY(canvas.sizeDelta.y, 0.3f).SetEase(Ease.InCubic).
                    SetDelay(0.6f).OnComplete(() => rage.gameObject.SetActive(false));

                mode.gameObject.SetActive(true);
                mode.DOKill();
                mode.DOLocalMoveY(canvas.sizeDelta.y, 0);

                mode.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutQuart);
                mode.DOLocalMoveY(-canvas.sizeDelta.y, 0.3f).SetEase(Ease.InCubic).
                    SetDelay(0.6f).OnComplete(() => mode.gameObject.SetActive(false));
            }
        }

        private void FuelAnimation(Vector3 pos)
        {
            var fuel = nitroFuel.Find(x => !x.activeInHierarchy);

            if (fuel != null)
            {
                fuel.SetActive(true);
                fuel.transform.position = pos;

                fuel.transform.DOMove(nitroContainer.transform.position, 0.3f).SetEase(Ease.InOutSine).
                    OnComplete(() => fuel.SetActive(false));
            }
        }

        private void MoreNitroCisternAnimation()
        {
            moreNitro.gameObject.SetActive(true);
            moreNitro.DOKill();

            // Snap to zero, grow to full size in 0.2 s, then after a 0.4 s delay shrink in 0.1 s
            // and hide.
            moreNitro.DOScale(Vector3.zero, 0);

            moreNitro.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutQuart);
            moreNitro.DOScale(Vector3.zero, 0.1f).
                SetDelay(0.4f).SetEase(Ease.OutQuart).OnComplete(() => moreNitro.gameObject.SetActive(false));
        }

        public void SetNitro(float nitro)
        {
            nitroTarget = Mathf.Clamp01(nitro);
        }

        private void Update()
        {
            // Ten units of nitro fill the bar; the ratio is clamped to 0..1.
            SetNitro(PlayerTraffic.nitroCurrencyLocal / 10f);
            // Eases toward the target at a rate of 3 per second, but jumps straight to it once the
            // target is full.
            currentNitro = Mathf.Lerp(currentNitro, nitroTarget, nitroTarget != 1 ? Time.deltaTime * 3 : 1); 

            isFull = nitroTarget == 1;

            if (isFull)
            {
                nitroContainer.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-3f, 3f));
            }

            glow.gameObject.SetActive(isFull);

            for (int a = 0; a < bars.Count; a++)
            {
                // For example, 10 bars and currentNitro 0.35 give index 3, so bars 0 to 3 are
                // shown.
                index = (int)(currentNitro * bars.Count);
                bars[a].SetActive(a <= index);
            }
        }
    }
}
