/*
 * Covers three small scripts, each set up on an inactive object or fed messages directly:
 * CubeDropZone's count of tracked cubes, BasicRigidBodyPush's response to character hits, and
 * DropdownSample's result text.
 */
using TMPro;
using UnityEngine;
using Xunit;

// Jobs 18 and 19: the drop-zone counter, the character's rigidbody push, the dropdown sample.
// (A kinematic body is not checked: the engine itself ignores forces on it.)
public class SmallScriptTests : TestBase
{
    [Fact]
    public void DropZoneCountsEachTrackedCubeOnce()
    {
        Collider a = new GameObject("A").AddComponent<BoxCollider>();
        Collider b = new GameObject("B").AddComponent<BoxCollider>();
        Collider stray = new GameObject("Stray").AddComponent<BoxCollider>();
        GameObject zone = Inactive("Zone");
        CubeDropZone counter = zone.AddComponent<CubeDropZone>();
        // Only A and B are tracked, so the stray collider never counts.
        counter.trackedCubes = new[] { a.gameObject, b.gameObject };
        zone.SetActive(true);
        Host.Step(0.02f);

        // Entering A, stray, A, B gives 2: the repeated A and the untracked stray add nothing.
        foreach (Collider c in new[] { a, stray, a, b })
        {
            zone.SendMessage("OnTriggerEnter", c);
        }

        Assert.Equal(2, counter.cubesPlacedCount);
    }

    [Fact]
    public void PushMovesOnlyBodiesOnItsLayersSideways()
    {
        BasicRigidBodyPush push = new GameObject("Player").AddComponent<BasicRigidBodyPush>();
        push.canPush = true;
        // The mask 1 << 8 selects layer 8 only.
        push.pushLayers = 1 << 8;
        push.strength = 2f;

        Rigidbody Crate(int layer, Vector3 move)
        {
            GameObject go = new GameObject("Crate");
            go.layer = layer;
            Rigidbody rb = go.AddComponent<Rigidbody>();
            // Each hit is sent straight to the push script with the crate's collider and the
            // character's move direction.
            push.gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit(go.AddComponent<BoxCollider>(), move));
            return rb;
        }

        // A move of (1, 0.2, 0) on layer 8 yields a velocity of (2, 0, 0): the vertical part is
        // dropped and the direction is scaled by strength 2. A layer 0 crate is outside the mask,
        // and a move with -0.5 downward pushes nothing.
        Assert.True(Crate(8, new Vector3(1f, 0.2f, 0f)).velocity == new Vector3(2f, 0f, 0f));
        Assert.True(Crate(0, Vector3.right).velocity == Vector3.zero);
        Assert.True(Crate(8, new Vector3(1f, -0.5f, 0f)).velocity == Vector3.zero);
    }

    [Fact]
    public void DropdownSampleWritesSelectionsOrTheError()
    {
        GameObject ui = Inactive("UI");
        DropdownSample sample = ui.AddComponent<DropdownSample>();
        TextMeshProUGUI text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        TMP_Dropdown plain = new GameObject("Plain").AddComponent<TMP_Dropdown>();
        TMP_Dropdown withPlaceholder = new GameObject("Placeholder").AddComponent<TMP_Dropdown>();
        // The fields are private [SerializeField]: set them as the Inspector would.
        void Set(string field, object value) => typeof(DropdownSample)
            .GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(sample, value);
        Set("text", text);
        Set("dropdownWithoutPlaceholder", plain);
        Set("dropdownWithPlaceholder", withPlaceholder);
        ui.SetActive(true);

        // With values 2 and 0 the text lists both selections, while a value of -1 on the
        // placeholder dropdown gives the error instead.
        plain.value = 2;
        withPlaceholder.value = 0;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 0", text.text);

        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
