/*
 * Loops a demo in which the player steps across the tiles in array order, and each tile takes the
 * paint material as the player reaches it. Every reset draws paintMaterial from themes and
 * standardMat from greyscaleTheme. It then paints tile 0 and greys the rest.
 */
using System.Collections;
using UnityEngine;
public class TutorialPaintMechanic : ITutorial {
    [SerializeField] MeshRenderer[] tiles;
    [SerializeField] Transform player;

    Material paintMaterial;
    Material standardMat;
    [SerializeField] Theme greyscaleTheme;
    [SerializeField] ThemeCollection themes;

    protected override void ResetTutorial() {
        paintMaterial = themes.Random.Random;
        standardMat = greyscaleTheme.Random;

        // set first tile to paint color
        tiles[0].material = paintMaterial;

        // set other tiles to greyscale colors
        for(int i = 1; i < tiles.Length; ++i) {
            MeshRenderer tile = tiles[i];
            tile.material = standardMat;
        }

        player.transform.position = new Vector3(0, 0, 3);
    }

    protected override IEnumerator ShowTutorial() {
        while(true) {
            ResetTutorial();

            // Tile 0 is the start tile and is already painted. Each step is a 0.25-second tween
            // with the repaint at its midpoint, so a pass over five tiles takes 4 × 0.25 = 1
            // second.
            for(int i = 1; i < tiles.Length; ++i) {
                MeshRenderer tile = tiles[i];
                Go.to(player, 0.25f, new GoTweenConfig().localPosition(tile.transform.localPosition).setEaseType(GoEaseType.Linear));
                yield return new WaitForSeconds(0.125f);
                tile.material = paintMaterial;
                yield return new WaitForSeconds(0.125f);
            }
        }
    }
}
