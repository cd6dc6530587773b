/*
 * Animates one cleared cell until it falls away. Start reads the first Tetris found, picks a
 * random spin, fall speed and sideways drift within its ranges, and moves the cell to depth cellZ.
 * Each Update then speeds up the fall, spins, moves, brightens and fades the sprite, and destroys
 * the object once it is below cellDestroyY.
 */
using Spacetris;
using UnityEngine;

namespace Sprites
{
    /// <summary>
    /// A cleared cell's exit, enabled by Tetris: it spins, drifts sideways, falls faster and
    /// faster, brightens and fades, by Tetris's "Cell animation settings", and destroys its
    /// GameObject once below cellDestroyY.
    /// </summary>
    public class CellClearAnimation : MonoBehaviour
    {
        private Tetris _settings;
        private SpriteRenderer _renderer;
        private float _rotationSpeed;
        private float _fallSpeed;
        private float _sideSpeed;

        private void Start()
        {
            // Only the speeds are fixed here; the other settings are read from Tetris every frame,
            // so changing them mid-flight takes effect at once.
            _settings = FindFirstObjectByType<Tetris>();
            _renderer = GetComponent<SpriteRenderer>();
            _rotationSpeed = Random.Range(_settings.cellMinRotationSpeed, _settings.cellMaxRotationSpeed);
            _fallSpeed = Random.Range(_settings.cellMinFallSpeed, _settings.cellMaxFallSpeed);
            _sideSpeed = Random.Range(-1f, 1f) * _settings.cellSideSpeedMultiplier;

            var position = transform.position;
            position.z = _settings.cellZ;
            transform.position = position;
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            // The speed grows by cellFallAccel each second before the move, so the drop distance
            // grows quadratically over time.
            _fallSpeed += _settings.cellFallAccel * dt;
            transform.Rotate(0, 0, _rotationSpeed * dt);
            transform.position += new Vector3(_sideSpeed * dt, -_fallSpeed * dt, 0);

            var color = _renderer.color;
            // Each channel grows by a per-frame factor and is capped at cellLightMultiplier; with
            // a multiplier of 2 at 1/60 s a frame, a channel grows about 1.7% a frame until it
            // reaches 2.
            var light = 1 + (_settings.cellLightMultiplier - 1) * dt;
            color.r = Mathf.Min(color.r * light, _settings.cellLightMultiplier);
            color.g = Mathf.Min(color.g * light, _settings.cellLightMultiplier);
            color.b = Mathf.Min(color.b * light, _settings.cellLightMultiplier);
            color.a -= _settings.cellTransparencyIncreaseSpeed * dt;
            _renderer.color = color;

            // The check uses the world position, so the cell is destroyed only by falling below
            // cellDestroyY, whatever its alpha.
            if (transform.position.y < _settings.cellDestroyY)
                Destroy(gameObject);
        }
    }
}
