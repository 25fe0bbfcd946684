/*
 * Exercises the game components and helpers through the HostTest harness, with each test building
 * its own objects and driving them by Player frames, button presses or SendMessage calls. The pool
 * manager, device settings and stored preferences are static and shared between tests, so tests
 * that touch them empty them first or restore them at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Welrovo.Util;
using Xunit;

/// <summary>The loading tip, effects, pools, device settings and resource types.</summary>
public class ComponentTests : HostTest
{
    class Item { }

    /// <summary>
    /// Creates a named GameObject under the given parent, so a test can put components on child
    /// objects beside the one it drives.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void TipDrawsItsButtonsAndAPressClosesItAndRunsThatButtonOnly()
    {
        var done = new List<string>();
        WelrovoForwardLoadingUIManager tips = WelrovoForwardLoadingUIManager.Instance;
        // Kind 2 draws both buttons, while the second dialog below passes 1 and only its first
        // button is drawn, so the leading number decides how many of the two buttons appear.
        tips.OpenTipsView(2, "更新?", "确定", () => done.Add("ok"), "取消", () => done.Add("cancel"));
        Player.RunFrame();
        Assert.Equal(new[] { "Box:更新?", "Button:确定", "Button:取消" }, Player.Drawn);
        // A press is expected to run that button's callback and, within the next two frames,
        // remove the box and all its buttons.
        Player.PressButton("取消");
        Player.RunFrame();
        Player.RunFrame();
        Assert.Empty(Player.Drawn);
        tips.OpenTipsView(1, "出错", "重试", () => done.Add("retry"), "取消", () => done.Add("cancel"));
        Player.RunFrame();
        Assert.Equal(new[] { "Box:出错", "Button:重试" }, Player.Drawn);
        Player.PressButton("重试");
        Player.RunFrame();
        Player.RunFrame();
        Assert.Empty(Player.Drawn);
        // Only the pressed buttons' callbacks ran, so the first dialog's ok and the second
        // dialog's cancel never fired.
        Assert.Equal(new[] { "cancel", "retry" }, done);
    }

    [Fact]
    public void UVAnimScrollsItsSkinnedRenderersOwnMaterialAndResetsPast64()
    {
        // One material is shared by a plain MeshRenderer and a SkinnedMeshRenderer on a child, to
        // show which renderer the animation writes to.
        Material shared = new Material();
        GameObject go = new GameObject("Water");
        MeshRenderer plain = go.AddComponent<MeshRenderer>();
        plain.sharedMaterial = shared;
        SkinnedMeshRenderer skin = Child(go, "Skin").AddComponent<SkinnedMeshRenderer>();
        skin.sharedMaterial = shared;
        UVAnim anim = go.AddComponent<UVAnim>();
        anim.Direction = new Vector2(1, 0.5f);
        anim.speed = 40;
        var seen = new List<Vector2>();
        for (int i = 0; i < 4; i++)
        {
            Player.RunFrame(1f); // Update sees the previous frame's deltaTime: 0, then 1
            seen.Add(skin.material.GetTextureOffset("_Layer1Tex"));
        }
        // Each second's step is speed times Direction, 40 × (1, 0.5) = (40, 20), so offsets go 0,
        // (40, 20), (80, 40), and the fourth is expected to be (40, 20) instead of (120, 60)
        // because 80 has passed 64.
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(40, 20), new Vector2(80, 40), new Vector2(40, 20) }, seen);
        // Reading skin.material gives that renderer its own material, and neither the shared
        // material nor the plain renderer's material is scrolled.
        Assert.Equal(Vector2.zero, shared.GetTextureOffset("_Layer1Tex"));
        Assert.Equal(Vector2.zero, plain.material.GetTextureOffset("_Layer1Tex"));
    }

    [Fact]
    public void ParticleScaleScalesTheOriginalStartSizes()
    {
        GameObject go = new GameObject("Fx");
        ParticleSystem a = go.AddComponent<ParticleSystem>();
        ParticleSystem b = Child(go, "Sub").AddComponent<ParticleSystem>();
        b.startSize = 0.5f;
        ParticleScale scale = go.AddComponent<ParticleScale>();
        scale.scale = 2;
        // Setting 2 and then 3 leaves 3 times the sizes, not 6, and repeating 3 changes nothing,
        // so each assignment scales the original start sizes rather than the current ones.
        scale.scale = 3;
        scale.scale = 3;
        // a kept a start size of 1, so 1 × 3 = 3, and the child's 0.5 becomes 1.5; scale 1 then
        // restores both.
        Assert.Equal(3f, a.startSize);
        Assert.Equal(1.5f, b.startSize);
        scale.scale = 1;
        Assert.Equal(1f, a.startSize);
        Assert.Equal(0.5f, b.startSize);
    }

    [Fact]
    public void RainsplashBoxesShareTheManagersMeshAndRunOnlyWhileVisible()
    {
        GameObject area = new GameObject("Rain");
        RainsplashManager manager = area.AddComponent<RainsplashManager>();
        RainsplashBox Box()
        {
            GameObject go = Child(area, "Box");
            go.AddComponent<MeshFilter>();
            return go.AddComponent<RainsplashBox>();
        }
        RainsplashBox a = Box(), b = Box();
        // After one frame both boxes are expected to be disabled until a visibility message comes,
        // and both are expected to hold the manager's single generated mesh.
        Player.RunFrame();
        Assert.False(a.enabled);
        Assert.False(b.enabled);
        Mesh mesh = manager.GetPreGennedMesh();
        Assert.Same(mesh, a.GetComponent<MeshFilter>().sharedMesh);
        Assert.Same(mesh, b.GetComponent<MeshFilter>().sharedMesh);
        // The mesh is 64 quads of 4 vertices each, flat at y = 0 and within 5.1 of the origin on x
        // and z.
        Assert.Equal(64 * 4, mesh.vertices.Length);
        Assert.All(mesh.vertices, v => Assert.True(Math.Abs(v.x) <= 5.1f && v.y == 0 && Math.Abs(v.z) <= 5.1f));
        // Visibility messages enable or disable only the box that receives them.
        a.gameObject.SendMessage("OnBecameVisible");
        Assert.True(a.enabled);
        Assert.False(b.enabled);
        a.gameObject.SendMessage("OnBecameInvisible");
        Assert.False(a.enabled);
    }

    [Fact]
    public void LoadingButtonPlaysItsClipOnReleaseAtItsPosition()
    {
        GameObject button = new GameObject("Button");
        button.transform.position = new Vector3(1, 2, 3);
        AudioSource source = Child(button, "Sound").AddComponent<AudioSource>();
        source.clip = new AudioClip();
        button.AddComponent<WelrovoGlobleLoadingUIButton>();
        // The Driver object made by the HostTest constructor starts at the origin, and a release
        // is expected to move it to the button's position (1, 2, 3).
        GameObject driver = GameObject.Find("Driver");
        button.SendMessage("OnPress", true);
        // A press with true plays nothing and moves nothing; only the release with false plays the
        // child's clip and moves Driver.
        Assert.Empty(source.playedClips);
        Assert.Equal(Vector3.zero, driver.transform.position);
        button.SendMessage("OnPress", false);
        Assert.Equal(new[] { source.clip }, source.playedClips);
        Assert.Equal(button.transform.position, driver.transform.position);
    }

    [Fact]
    public void NewObjectPoolGivesBackLastPushedFirstThenNewOnesAndForgetsOnRelease()
    {
        // The new-object pool is static and keyed by type, so it is emptied first to keep other
        // tests' leftovers out.
        CocoPoolMgr.ReleaseNewPool<Item>();
        Item a = new Item(), b = new Item();
        CocoPoolMgr.PushNewObj(a);
        CocoPoolMgr.PushNewObj(b);
        // Objects come back last in, first out: b, then a.
        Assert.Same(b, CocoPoolMgr.GetNewObj<Item>());
        Assert.Same(a, CocoPoolMgr.GetNewObj<Item>());
        // An empty pool makes a new instance instead of returning null.
        Item fresh = CocoPoolMgr.GetNewObj<Item>();
        Assert.NotNull(fresh);
        Assert.NotSame(a, fresh);
        CocoPoolMgr.PushNewObj(a);
        // Releasing drops the pooled objects, so a, pushed just before, is not handed out again.
        CocoPoolMgr.ReleaseNewPool<Item>();
        Assert.NotSame(a, CocoPoolMgr.GetNewObj<Item>());
    }

    [Fact]
    public void InstancePoolGivesBackLastPushedFirstCopiesTheTemplateAndDestroysOnRelease()
    {
        GameObject tpl = new GameObject("Bullet");
        GameObject first = (GameObject)CocoPoolMgr.GetInsObj(tpl);
        GameObject second = (GameObject)CocoPoolMgr.GetInsObj(tpl);
        // An empty instance pool clones the template with the "(Clone)" suffix, and each call
        // gives a separate copy.
        Assert.Equal("Bullet(Clone)", first.name);
        Assert.NotSame(first, second);
        CocoPoolMgr.PushInsObj(tpl, first);
        CocoPoolMgr.PushInsObj(tpl, second);
        Assert.Same(second, CocoPoolMgr.GetInsObj(tpl));
        Assert.Same(first, CocoPoolMgr.GetInsObj(tpl));
        CocoPoolMgr.PushInsObj(tpl, first);
        CocoPoolMgr.PushInsObj(tpl, second);
        // Release destroys the pooled copies, which then convert to false, while the template
        // survives and can still be cloned.
        CocoPoolMgr.ReleaseInsPool(tpl);
        Assert.False((bool)first);
        Assert.False((bool)second);
        Assert.True((bool)tpl);
        Assert.True((bool)CocoPoolMgr.GetInsObj(tpl));
        // A null template yields null rather than throwing.
        Assert.Null(CocoPoolMgr.GetInsObj(null));
    }

    [Fact]
    public void ShowCountsDefaultByMemorySizeAndCapAStoredSetting()
    {
        // systemMemorySize is static, so it is saved here and put back at the end for later tests.
        int memory = MyDeviceInfo.systemMemorySize;
        void Check(int players, int particles)
        {
            // Assigning -1 is expected to make each getter fall back to its memory-based default,
            // capped by any stored setting.
            MyDeviceInfo.maxShowPlayerCount = -1;
            MyDeviceInfo.maxShowParticleCount = -1;
            Assert.Equal(players, MyDeviceInfo.maxShowPlayerCount);
            Assert.Equal(particles, MyDeviceInfo.maxShowParticleCount);
        }
        // Above 2560 gives 20 players and 150 particles, 2560 itself gives 15 and 100, and 1536
        // gives 10 and 50; per the checks below, 2048 falls in the 15 and 100 band.
        MyDeviceInfo.systemMemorySize = 2561; Check(20, 150);
        MyDeviceInfo.systemMemorySize = 2560; Check(15, 100);
        MyDeviceInfo.systemMemorySize = 1536; Check(10, 50);
        MyDeviceInfo.systemMemorySize = 2048;
        PlayerPrefs.SetInt("SETTING_PLAYER_COUNT", 12);
        PlayerPrefs.SetInt("SETTING_PARTICLE_COUNT", 500);
        // Stored settings are capped by the band's defaults: 12 players is under 15 and kept, and
        // 500 particles is over 100 and cut to 100.
        Check(12, 100);
        PlayerPrefs.SetInt("SETTING_PLAYER_COUNT", 30);
        PlayerPrefs.SetInt("SETTING_PARTICLE_COUNT", 80);
        // 30 players is cut to 15, while 80 particles is under 100 and kept.
        Check(15, 80);
        MyDeviceInfo.systemMemorySize = memory;
    }

    [Fact]
    public void ParticleCountChangeTriggersTheShowCountEventButTheSameValueDoesNot()
    {
        int heard = 0;
        CocoEventDispatcher.AddEventListener(CocoGlobalEvent.UPDATE_SHOW_PLAYER_COUNT, () => heard++);
        // Setting 40 first puts the value in a known state, and the counter is cleared afterwards
        // so any event from that assignment is not counted.
        MyDeviceInfo.maxShowParticleCount = 40;
        heard = 0;
        // Assigning the current value again must not raise UPDATE_SHOW_PLAYER_COUNT, while a
        // different value raises it once and is stored.
        MyDeviceInfo.maxShowParticleCount = 40;
        Assert.Equal(0, heard);
        MyDeviceInfo.maxShowParticleCount = 30;
        Assert.Equal(1, heard);
        Assert.Equal(30, MyDeviceInfo.maxShowParticleCount);
    }

    [Fact]
    public void HidePlayerAutoFightComesFromTheStoredSetting()
    {
        // the setting is read once per process; no other test reads it
        PlayerPrefs.SetInt("SETTING_HIDE_PLAYER_AUTO_FIGHT", 1);
        Assert.True(MyDeviceInfo.isHidePlayerAutoFight);
    }

    [Fact]
    public void ResTypeMatchesASubstringAnywhereAndTheFirstRuleWins()
    {
        // Rules are checked in a fixed order: "a.conf.png" is CONFIG ahead of the image rule, and
        // "b.jpg.bytes" is IMAGE ahead of the bytes rule.
        Assert.Equal(ResType.CONFIG, ResType.getType("a.conf.png"));
        Assert.Equal(ResType.IMAGE, ResType.getType("b.jpg.bytes"));
        Assert.Equal(ResType.XML_JSON_BYTES, ResType.getType("c.json"));
        Assert.Equal(ResType.SOUND, ResType.getType("d.mp3"));
        Assert.Equal(ResType.ASSETBUNDLE, ResType.getType("e.bundle"));
        // The match need not be at the end of the name: ".abc" still counts as ASSETBUNDLE.
        Assert.Equal(ResType.ASSETBUNDLE, ResType.getType(".abc"));
        // A name that matches no rule gives 0, and null throws NullReferenceException instead of
        // returning 0.
        Assert.Equal(0, ResType.getType("readme.txt"));
        Assert.ThrowsAny<NullReferenceException>(() => ResType.getType(null));
    }
}
