using TMPro;
using UnityEngine;
using Xunit;

// Job 6: PlayerInteractor, the caller of IInteractable.
public class InteractorTests : TestBase
{
    Camera camera;
    TextMeshProUGUI prompt;
    TextMeshProUGUI message;

    public InteractorTests()
    {
        GameObject player = Inactive("Player");
        camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.SetParent(player.transform);
        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
        PlayerInteractor interactor = player.AddComponent<PlayerInteractor>();
        interactor.playerCamera = camera;
        interactor.promptText = prompt;
        player.SetActive(true);

        GameObject ui = new GameObject("UI");
        message = new GameObject("Message").AddComponent<TextMeshProUGUI>();
        ui.AddComponent<MessageUI>().messageText = message;
        new GameObject("Hand").AddComponent<ItemManager>();
    }

    // Something with a box collider two metres ahead of the camera.
    static GameObject Ahead(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.position = new Vector3(0f, 1.6f, 2f);
        go.AddComponent<BoxCollider>();
        return go;
    }

    [Fact]
    public void LookingAtPickupShowsPromptAndEPutsItInTheHand()
    {
        PickupItem item = Ahead("Key").AddComponent<PickupItem>();
        item.itemId = "Key";

        Host.Step(0.02f);
        Assert.Equal("Pick up Key", prompt.text);
        Assert.True(prompt.gameObject.activeSelf);

        Host.Press(KeyCode.E);
        Host.Step(0.02f);
        Assert.True(ItemManager.Instance.HasItem("Key"));
        Assert.True(item == null);

        Host.Step(0.02f);
        Assert.False(prompt.gameObject.activeSelf);
    }

    [Fact]
    public void SecondPickupIsRefusedWithMessage()
    {
        ItemManager.Instance.TryPickUp("Box", null, null);
        PickupItem item = Ahead("Key").AddComponent<PickupItem>();
        item.itemId = "Key";

        Host.Press(KeyCode.E);
        Host.Step(0.02f);
        Host.Step(0.02f);

        Assert.True(item != null);
        Assert.True(ItemManager.Instance.HasItem("Box"));
        Assert.Equal("I can only carry one item at a time", message.text);
        Assert.True(message.gameObject.activeSelf);
    }
}
