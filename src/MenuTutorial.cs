/*
 * Shows one of several tutorial textures on a RawImage, stepping forward or back with wraparound,
 * and restarts at the first texture whenever the object is enabled; the select and deselect
 * handlers only tint the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTutorial : MonoBehaviour
{
    public RawImage tutorialImage;
    public Texture[] tutorialTextures;

    [Space]
    public Color selectedColor = Color.white;
    public Color normalColor = new Color(0.3490566f, 0.3490566f, 0.3490566f);

    private int _index;

    // Used by the pause menu buttons to animate tutorial image
    public void OnSelectTutorial()
    {
        tutorialImage.color = selectedColor;
    }
    public void OnDeselectTutorial()
    {
        tutorialImage.color = normalColor;
    }

    private void OnEnable()
    {
        // reset to the first tutorial
        tutorialImage.texture = tutorialTextures[0];
        // tutorialTextures must hold at least one texture, or the assignment above throws.
        _index = 0;
    }

    public void PreviousTutorial()
    {
        // Wraps from the first texture to the last: with 3 textures, index 0 goes to 2.
        if(_index <= 0)
        {
            _index = tutorialTextures.Length - 1;
        }
        else
        {
            _index--;
        }
        SetTexture();
    }

    public void NextTutorial()
    {
        // Wraps from the last texture to the first: with 3 textures, index 2 goes to 0.
        if (_index >= tutorialTextures.Length - 1)
        {
            _index = 0;
        }
        else
        {
            _index++;
        }
        SetTexture();
    }

    private void SetTexture()
    {
        tutorialImage.texture = tutorialTextures[_index];
    }
}
