/*
 * Keeps the box's meshes out of the local holder's own first-person view. It hooks the render
 * pipeline's per-camera begin and end events, forces every child MeshRenderer off just before a
 * matching camera draws, and puts back each renderer's earlier flag when that camera finishes.
 */
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering;

public sealed class CarriedVisibility : MonoBehaviour
{
    private BoomboxItem box;
    private MeshRenderer[] meshes;
    private bool[] saved;
    private Camera hiddenFor;

    private void Awake()
    {
        box = GetComponent<BoomboxItem>();
        meshes = GetComponentsInChildren<MeshRenderer>(true);
        saved = new bool[meshes.Length];
    }

    private void OnEnable()
    {
        RenderPipelineManager.beginCameraRendering += Begin;
        RenderPipelineManager.endCameraRendering += End;
    }

    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= Begin;
        RenderPipelineManager.endCameraRendering -= End;
        // Restoring here stops meshes from staying hidden once the events are unhooked.
        Restore();
    }

    internal bool FirstPerson(Camera camera)
    {
        PlayerControllerB holder = box.playerHeldBy;
        // Only the local, living holder's own gameplay camera, while the box is pocketed.
        if (!holder || !GameNetworkManager.Instance || holder != GameNetworkManager.Instance.localPlayerController
            || holder.isPlayerDead || !box.isPocketed || camera != holder.gameplayCamera)
            return false;
        // The camera must also be close to the holder's upper spine.
        Transform spine = holder.upperSpine;
        // A missing spine counts as first person. Otherwise the camera must lie within 0.55
        // horizontally and under 1 vertically of it; for example, a 0.5 horizontal offset gives
        // 0.25 < 0.3025 and passes.
        return !spine || Vector3.ProjectOnPlane(camera.transform.position - spine.position, Vector3.up).sqrMagnitude < 0.55f * 0.55f
            && Mathf.Abs(camera.transform.position.y - spine.position.y) < 1f;
    }

    // Hides the box's meshes for the holder's own camera only.
    private void Begin(ScriptableRenderContext context, Camera camera)
    {
        // Undo any hide still pending from an earlier camera before deciding for this one.
        Restore();
        if (!FirstPerson(camera)) return;
        hiddenFor = camera;
        for (int i = 0; i < meshes.Length; i++)
        {
            // Remember each renderer's own flag so that ones already forced off stay off after
            // Restore.
            saved[i] = meshes[i].forceRenderingOff;
            meshes[i].forceRenderingOff = true;
        }
    }

    private void End(ScriptableRenderContext context, Camera camera)
    {
        if (camera == hiddenFor)
            Restore();
    }

    private void Restore()
    {
        // A null hiddenFor means nothing is hidden, so stale saved flags are never written back.
        if (!hiddenFor) return;
        for (int i = 0; i < meshes.Length; i++)
            if (meshes[i]) meshes[i].forceRenderingOff = saved[i];
        hiddenFor = null;
    }
}
