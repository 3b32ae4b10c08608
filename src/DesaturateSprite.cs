/*
 * Writes one float shader property on this object's SpriteRenderer through a
 * MaterialPropertyBlock, so the value changes for this renderer alone and not on the shared
 * material. Awake targets "_OutputSaturation"; each Init method makes a fresh block and points
 * PropertyID at another property name, replacing the previous target. Every SetSaturation method
 * does the same read, set and write-back on whatever PropertyID holds, so the property they change
 * depends only on which initialiser ran last.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DesaturateSprite : MonoBehaviour
{
    SpriteRenderer spriteRenderer;
    MaterialPropertyBlock propertyBlock;
    /// <summary>
    /// Cached shader property ID; every initialiser overwrites it.
    /// </summary>
    int PropertyID;

    /// <summary>
    /// Like the other Init methods, this must run before the SetSaturation calls meant for its
    /// property, and calling it after Awake replaces the default target.
    /// </summary>
    public void InitBlankProperty()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("\n");
    }

    public void InitStarPower()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("Star Power");
    }

    public void InitPlusSign()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID(" + ");
    }

    public void SetSaturationOne(float newStarBeat)
    {
        // Reading the renderer's current block first keeps the values already in it, and only this
        // one float is overwritten.
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarBeat);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }

    public void SetSaturationTwo(float newStarPower)
    {
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarPower);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }
    
    public void SetSaturationThree(float newStarBeat)
    {
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarBeat);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }

    public void InitTom1()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("Tom1");
    }

    public void SetSaturationFour(float newStarBeat)
    {
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarBeat);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }

    public void SetSaturationFive(float newStarBeat)
    {
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarBeat);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }

    public void InitNoModifiers()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("No Modifiers");
    }

    public void InitChangeInstrument()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("Change Instrument");
    }

    public void SetSaturationSix(float newStarBeat)
    {
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarBeat);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }

    /// <summary>
    /// Runs when the component wakes, so the saturation property is the target until an Init method
    /// replaces it.
    /// </summary>
    public void Awake()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("_OutputSaturation");
    }

    public void InitSixFretGuitarCoop()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("6 Fret Guitar Coop");
    }

    public void InitYear()
    {
        propertyBlock = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        PropertyID = Shader.PropertyToID("year");
    }

    /// <summary>
    /// Works exactly like the other SetSaturation methods: PropertyID, not the method's name,
    /// decides which property is set.
    /// </summary>
    public void SetSaturationSeven(float newStarBeat)
    {
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(PropertyID, newStarBeat);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }
}
