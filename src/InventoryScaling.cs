/*
 * Sizes an inventory window to a near-square grid for a number of slots, adding fixed padding to
 * the cell and spacing sizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryScaling : MonoBehaviour
{
    [SerializeField] private GridLayoutGroup grid;

    private const int minColumns = 5;

    public void ResizeWindow(int numElements)
    {
        int squareNumber = Mathf.Clamp(NearestSquare(numElements), minColumns, 100);
        int numColumns = squareNumber;
        int firstNumberBelow = (squareNumber - 1) * (squareNumber - 1);
        // Example: 30 slots give floor(√30) + 1 = 6 columns, and 30 − 25 = 5 is below 6, so 5 rows
        // show.
        int showRows = Mathf.Abs(numElements - firstNumberBelow) >= squareNumber ? squareNumber : squareNumber - 1;
        int sizeX = (int)(numColumns * grid.cellSize.x) + 12 + 2 + ((int)grid.spacing.x * numColumns);
        int sizeY = (int)(showRows * grid.cellSize.y) + 50 + 2 + ((int)grid.spacing.y * showRows);
        GetComponent<RectTransform>().sizeDelta = new Vector2(sizeX, sizeY);
    }

    private int NearestSquare(int num)
    {
        return (Mathf.FloorToInt(Mathf.Sqrt(num))) + 1;
    }
}
