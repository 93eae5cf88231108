/*
 * Sets up the finish platform. It reparents its three character props into the level, marks them
 * as crate elements, and shows the two that match the selected character. It then retypes the tile
 * row below it, walking out from its own column while tiles exist and are NORMAL, to FINISH, or to
 * END_GAME when isGameEnd is set.
 */
using UnityEngine;

public class EndPlatform : MonoBehaviour
{
	public bool isGameEnd;
	
	public PlatformElement character1;
	public PlatformElement character2;
	public PlatformElement character3;
	private Vector3 posLeft;

	private void Start () 
	{
		character1.transform.parent = GameController.instance.level.transform;
		character1.GetComponent<PlatformElement>().type = PlatformElement.TYPE.CRATE;
		character1.GetComponent<PlatformElement>().level = GameController.instance.level;
		// Saved so the stretch case can place character3 where character1 stood.
		posLeft = character1.transform.localPosition;
		
		character2.transform.parent = GameController.instance.level.transform;
		character2.GetComponent<PlatformElement>().type = PlatformElement.TYPE.CRATE;
		character2.GetComponent<PlatformElement>().level = GameController.instance.level;
		
		character3.transform.parent = GameController.instance.level.transform;
		character3.GetComponent<PlatformElement>().type = PlatformElement.TYPE.CRATE;
		character3.GetComponent<PlatformElement>().level = GameController.instance.level;
		
		// Any other character name leaves all three props in their prefab active state.
		if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "vim") 
		{
			character1.gameObject.SetActive(true);
			character2.gameObject.SetActive(true);
			character3.gameObject.SetActive(false);
		}
		else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "kidney") 
		{
			character1.gameObject.SetActive(true);
			character2.gameObject.SetActive(false);
			character3.gameObject.SetActive(true);
		}
		else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "stretch") 
		{
			character1.gameObject.SetActive(false);
			character2.gameObject.SetActive(true);
			character3.gameObject.SetActive(true);
			character3.transform.localPosition = posLeft;
			character3.GetComponent<CharacterProp>().isLeft = true;
		}
		
		// The cast applies before the division, so this is integer tile division: local (168, 320)
		// gives tile (10, 20).
		int xT = (int) gameObject.transform.localPosition.x / 16;
		int yT = (int) gameObject.transform.localPosition.y / 16;

		if (!isGameEnd)
		{
			// Row yT - 8 is scanned rightward from the platform's column, then leftward from one
			// column over. Each scan stops at the grid edge, at a gap or at a non-NORMAL tile.
			for (int i = 0; xT + i <= GameController.instance.level.WIDTH - 1 && GameController.instance.level.grid[xT + i, yT - 8] != null && GameController.instance.level.grid[xT + i, yT - 8].type == Tile.TYPE.NORMAL; i++)
			{
				GameController.instance.level.grid[xT + i, yT - 8].type = Tile.TYPE.FINISH;
			}
			for (int i = 1; xT - i >= 0 && GameController.instance.level.grid[xT - i, yT - 8] != null && GameController.instance.level.grid[xT - i, yT - 8].type == Tile.TYPE.NORMAL; i++)
			{
				GameController.instance.level.grid[xT - i, yT - 8].type = Tile.TYPE.FINISH;
			}
		}
		else
		{
			// For the game end the row is yT - 6, and only tiles to the right of the platform's
			// own column change.
			for (int i = 1; xT + i <= GameController.instance.level.WIDTH - 1 && GameController.instance.level.grid[xT + i, yT - 6] != null && GameController.instance.level.grid[xT + i, yT - 6].type == Tile.TYPE.NORMAL; i++)
			{
				GameController.instance.level.grid[xT + i, yT - 6].type = Tile.TYPE.END_GAME;
			}
		}
		
		
		
	}
}
