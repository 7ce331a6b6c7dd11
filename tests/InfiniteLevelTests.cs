/*
 * Builds a chain of level pieces in code: a first Subscene in the scene and a SubsceneList holding
 * one piece prefab and an end prefab. It then steps frames and checks how many pieces spawn, their
 * spawnCount and x position, where the end piece lands, which pieces show their camera problem,
 * and that a second SubsceneList is destroyed. Spawned records the pieces in the order they are
 * enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class InfiniteLevelTests : Frames
{
    // Marks each spawned piece as it is enabled, so that the test can follow the chain.
    class Spawned : MonoBehaviour
    {
        /// <summary>
        /// Static, so it lives across tests; Chain clears it first.
        /// </summary>
        public static List<Subscene> pieces = new List<Subscene>();
        void OnEnable() => pieces.Add(GetComponent<Subscene>());
    }

    static Subscene Piece(GameObject o, params int[] cameraProblemScenes)
    {
        Subscene piece = o.AddComponent<Subscene>();
        // The end point lies 10 along x, so spawned pieces land at 10, 20 and 30 and the end piece
        // follows at 40.
        piece.endPoint = Level.Add("End Point", o.transform, new Vector3(10, 0, 0));
        piece.cameraProblem = Level.Add("Camera Problem", o.transform);
        piece.cameraProblem.SetActive(false);
        piece.cameraProblemScenes = cameraProblemScenes;
        return piece;
    }

    // A SubsceneList holding one piece prefab and the end piece, and the first piece in the scene.
    static Subscene Chain(params int[] cameraProblemScenes)
    {
        Spawned.pieces.Clear();
        SubsceneList lists = new GameObject("Subscenes").AddComponent<SubsceneList>();
        lists._subscenes = new List<Subscene> { Piece(Engine.Prefab("Piece")) };
        lists._subscenes[0].gameObject.AddComponent<Spawned>();
        lists._endScene = Engine.Prefab("End");
        return Piece(new GameObject("First"), cameraProblemScenes);
    }

    [Fact]
    public void PiecesSpawnEndToEndForTheSavedLengthThenTheEndPiece()
    {
        PlayerPrefs.SetInt("InfiniteLevelLength", 3);
        Chain();
        Run(0.2f);
        Assert.Equal(new[] { 2, 1, 0 }, Spawned.pieces.Select(p => p.spawnCount));
        Assert.Equal(new[] { 10f, 20, 30 }, Spawned.pieces.Select(p => p.transform.position.x));
        Assert.Equal(40, GameObject.Find("End(Clone)").transform.position.x);
    }

    [Fact]
    public void CameraProblemsOnlyInListedPiecesADuplicateListGoesAndNoLengthKeepsFourPieces()
    {
        PlayerPrefs.SetInt("InfiniteLevelLength", 3);
        Subscene first = Chain(3, 1);
        SubsceneList duplicate = new GameObject("Subscenes").AddComponent<SubsceneList>();
        Run(0.2f);
        // With 3 and 1 listed, only the first piece and the spawned piece with spawnCount 1 show
        // their camera problem.
        Assert.Equal(new[] { true, false, true, false }, Spawned.pieces.Prepend(first).Select(p => p.cameraProblem.activeSelf));
        Assert.False(duplicate);

        // The Frames constructor runs once per test, so the second case resets the scene and prefs
        // itself.
        SceneManager.LoadScene(0);
        PlayerPrefs.DeleteAll();
        Chain();
        Run(0.2f);
        // With no saved length, four pieces spawn and the end piece lands at 50.
        Assert.Equal(new[] { 3, 2, 1, 0 }, Spawned.pieces.Select(p => p.spawnCount));
        Assert.Equal(50, GameObject.Find("End(Clone)").transform.position.x);
    }
}
