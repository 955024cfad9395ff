/*
 * Drives a drawer with the E key through a player camera and PlayerInteractor. The tests check its
 * prompt text, its slide out along negative x and back, that E is ignored mid-slide, and that the
 * prompt needs the assigned collider. The constructor puts the camera one metre up and the drawer
 * two metres ahead at the same height, so the camera looks straight at the drawer's body collider.
 * The drawer is wired while inactive and activated last, so it starts with every field set.
 */
using TMPro;
using UnityEngine;
using Xunit;

// Job 9: a sliding drawer used through PlayerInteractor.
public class DrawerTests : TestBase
{
    Camera camera;
    DrawerInteract drawer;
    Transform body;
    TextMeshProUGUI prompt;

    public DrawerTests()
    {
        GameObject player = new GameObject("Player");
        camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.SetParent(player.transform);
        camera.transform.localPosition = new Vector3(0f, 1f, 0f);
        player.AddComponent<PlayerInteractor>().playerCamera = camera;

        GameObject go = Inactive("Drawer", new Vector3(0f, 1f, 2f));
        body = new GameObject("Body").transform;
        body.SetParent(go.transform, false);
        prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
        drawer = go.AddComponent<DrawerInteract>();
        drawer.playerCamera = camera;
        drawer.interactionText = prompt;
        drawer.interactionCollider = body.gameObject.AddComponent<BoxCollider>();
        drawer.drawerBody = body;
        drawer.direction = DrawerInteract.SlideDirection.NegativeX;
        go.SetActive(true);
    }

    [Fact]
    public void ESlidesItOutAlongItsAxisAndBack()
    {
        Host.Step(0.02f);
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Equal("(E) Open Drawer", prompt.text);

        Host.Press(KeyCode.E);
        Host.Run(0.5f);
        // Half a second is expected to finish the slide, to 0.4 along -x because direction is
        // NegativeX. Vector3's == compares within a small tolerance, so float drift from the slide
        // still passes.
        Assert.True(body.localPosition == new Vector3(-0.4f, 0f, 0f));
        Assert.Equal("(E) Close Drawer", prompt.text);

        Host.Press(KeyCode.E);
        Host.Run(0.5f);
        Assert.True(body.localPosition == Vector3.zero);
    }

    [Fact]
    public void EDuringASlideIsIgnored()
    {
        // The second press lands one frame into the slide. If it were taken, the drawer would turn
        // back and end closed, not open at -0.4.
        Host.Press(KeyCode.E);
        Host.Step(0.02f);
        Host.Press(KeyCode.E);
        Host.Run(0.5f);

        Assert.True(drawer.isOpen);
        Assert.True(body.localPosition == new Vector3(-0.4f, 0f, 0f));
    }

    [Fact]
    public void PromptShowsOnlyOnTheAssignedCollider()
    {
        // The frame sits at world z 1, between the camera at z 0 and the body at z 2. The ray hits
        // the frame and not the assigned interactionCollider.
        GameObject frame = new GameObject("Frame");
        frame.transform.SetParent(drawer.transform, false);
        frame.transform.localPosition = new Vector3(0f, 0f, -1f);
        frame.AddComponent<BoxCollider>();

        Host.Run(0.1f);
        Assert.False(prompt.gameObject.activeSelf);

        // Hiding the frame clears the line of sight, and the prompt returns on the next frame.
        frame.SetActive(false);
        Host.Step(0.02f);
        Assert.True(prompt.gameObject.activeSelf);
    }
}
