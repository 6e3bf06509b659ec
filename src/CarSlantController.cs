/*
 * Drives a shader float, "_SlantAmount", on per-car copies of the listed materials. Awake clones
 * each target material and swaps the copy onto every child renderer using the original, so other
 * objects sharing the original keep their value. Update eases the value toward direction ×
 * SlantMultiplier at SlantSpeed units per second.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarSlantController : MonoBehaviour
{
    public float SlantMultiplier;
    public float SlantSpeed;
    public List<Material> TargetMaterials;

    private readonly Dictionary<Material, Material> _instanced = new Dictionary<Material, Material>();
    private Dictionary<Material, Material>.ValueCollection _instancedList;
    private int _slantAmountId;
    private float _currentMultiplier;
    private float _targetMultiplier;

    private void Awake()
    {
        foreach (Material material in TargetMaterials)
        {
            // A material listed twice is cloned twice, and only the last copy is kept.
            _instanced[material] = Instantiate(material);
        }

        foreach (Renderer ren in GetComponentsInChildren<Renderer>(true))
        {
            // Renderers are matched on the exact original material instance, including inactive
            // children.
            if (_instanced.ContainsKey(ren.sharedMaterial))
            {
                ren.sharedMaterial = _instanced[ren.sharedMaterial];
            }
        }

        _instancedList = _instanced.Values;

        _slantAmountId = Shader.PropertyToID("_SlantAmount");
    }

    public void SetTurningDirection(float direction)
    {
        _targetMultiplier = direction * SlantMultiplier;
    }

    private void Update()
    {
        // With SlantSpeed 2 at 60 fps, the value moves at most about 0.033 per frame.
        _currentMultiplier = Mathf.MoveTowards(_currentMultiplier, _targetMultiplier, SlantSpeed * Time.deltaTime);

        foreach (Material material in _instancedList)
        {
            material.SetFloat(_slantAmountId, _currentMultiplier);
        }
    }
}
