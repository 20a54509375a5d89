/*
 * Exercises the fire plugin end to end in the stubbed world: each test spawns prefabs with Spawn,
 * starts a fire with Burn, Ignite or Hit, advances time with Engine.Frame or Engine.Run, and reads
 * the outcome back through Health, Resist, Burning and Live from the WorldTest base. Config
 * entries are changed with Set inside a test, and several assertions compare results against the
 * same config values, so they hold for whatever defaults the plugin has. The last few tests call
 * static helpers directly: Scaler.GetScaler, Scaler.ScaleTexture, CalculateCombinedBounds and
 * Parse2List.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireSpreads;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Plugin = FireSpreads.FireSpreads;

public class FireTests : WorldTest
{
    /// <summary>
    /// Expression-bodied, so it reads the config value on each use rather than once.
    /// </summary>
    private static float MaxResist => Plugin.MaxFireHealthConfig.Value;

    /// <summary>
    /// A single fire hit equal to the full MaxFireHealth, at the plugin's fire tool tier; the tests
    /// rely on one such hit to leave an object burning.
    /// </summary>
    private static void Burn(GameObject go) => Hit(go, fire: MaxResist, tier: Plugin.FireToolTier);

    /// <summary>
    /// Steps at most 900 frames, stopping as soon as done is true; the condition is checked once
    /// more after the loop, so a condition that never comes true fails the test instead of looping
    /// forever.
    /// </summary>
    private static void RunUntil(Func<bool> done)
    {
        for (int frame = 0; frame < 900 && !done(); frame++)
            Engine.Frame();
        Assert.True(done());
    }

    /// <summary>
    /// Swaps in a wet environment named Rain; only the environment object changes, and tests set
    /// the rain probabilities themselves before calling this.
    /// </summary>
    private static void Rain() => EnvMan.instance.m_currentEnv = new EnvSetup { m_name = "Rain", m_isWet = true };

    [Fact]
    public void WorldLoadGivesBurnablesAHiddenScaledFireAndBounds()
    {
        Transform location = ZoneSystem.instance.m_locations[0].m_prefab.transform;
        List<GameObject> room = DungeonDB.instance.m_rooms[0].m_netViews.Select(v => v.gameObject).ToList();
        // Covers both the prefabs registered in ZNetScene and the copies nested in the location
        // and dungeon room, which are separate objects carrying the prefabs' names and must be
        // prepared as well.
        IEnumerable<GameObject> burnables = new[] { "Beech1", "beech_log", "beech_log_half", "Beech_Stub", "woodwall" }
            .Select(ZNetScene.instance.GetPrefab)
            .Concat(new[] { location.Find("woodwall").gameObject, location.Find("Beech1").gameObject, room.Single(go => go.name == "woodwall") });
        foreach (GameObject go in burnables)
        {
            Transform fire = go.transform.Find("bid_fire");
            Assert.False(fire.gameObject.activeSelf);
            Transform flames = fire.Find("Particles").Find("flames (1)");
            // The flames must be fitted to the object, either by the transform's scale or by the
            // particle shape's scale, so at least one of them has left the unit value.
            Assert.True(flames.localScale != Vector3.one || flames.GetComponent<ParticleSystem>().shape.scale != Vector3.one, go.name);
            // The bounds table is keyed by name, so the copies named like the prefabs find the
            // same entry.
            Assert.True(FireController.m_allBounds.ContainsKey(go.name));
        }

        // Stone pieces get neither a fire child nor a bounds entry.
        foreach (GameObject stone in new[] { ZNetScene.instance.GetPrefab("stone_wall_1x1"), location.Find("stone_wall_1x1").gameObject, room.Single(go => go.name == "stone_wall_1x1") })
            Assert.Null(stone.transform.Find("bid_fire"));
        Assert.False(FireController.m_allBounds.ContainsKey("stone_wall_1x1"));
    }

    [Fact]
    public void BurningTreeLosesHealthFallsIntoBurningLogAndStumpAndTintsItsEffect()
    {
        GameObject tree = Spawn("Beech1", 0f);
        Burn(tree);
        for (int second = 0; second < 3; second++)
        {
            float health = Health(tree);
            Engine.Run(1f);
            Assert.True(Health(tree) < health);
        }

        // A huge fire damage makes the tree die well inside RunUntil's 900 frames.
        Set(Plugin.FireDamageConfig, 1e6f);
        RunUntil(() => tree == null);
        Assert.True(Burning(Live("beech_log").Single()));
        Assert.True(Burning(Live("Beech_Stub").Single()));
        GameObject cut = SceneManager.GetActiveScene().GetRootGameObjects().Last(go => go.name == "vfx_beech_cut(Clone)");
        Assert.NotEmpty(cut.GetComponentsInChildren<Renderer>());
        // Every renderer of the tree's cut effect must carry the burning colour as emission, so
        // the falling tree's effect looks like it burns.
        Assert.All(cut.GetComponentsInChildren<Renderer>(), r => Assert.True(r.material.GetColor("_EmissionColor") == FireController.s_burningColor));
    }

    [Fact]
    public void BurningLogSplitsIntoBurningHalvesAndDropsCoal()
    {
        GameObject log = Spawn("beech_log", 0f);
        Ignite(log);
        Set(Plugin.FireDamageConfig, 1e6f);
        RunUntil(() => log == null);
        // The log splits into exactly two burning halves, and with burning its drops become coal
        // instead of wood.
        Assert.Equal(2, Live("beech_log_half").Count(Burning));
        Assert.NotEmpty(Live("Coal"));
        Assert.Empty(Live("Wood"));
    }

    [Fact]
    public void BurningStumpBurnsOutAndDropsCoal()
    {
        GameObject stump = Spawn("Beech_Stub", 0f);
        Ignite(stump);
        Set(Plugin.FireDamageConfig, 1e6f);
        RunUntil(() => stump == null);
        Assert.NotEmpty(Live("Coal"));
        Assert.Empty(Live("Wood"));
    }

    [Fact]
    public void BurningWallIgnitesWoodWearsStoneGoesOutOnRepairAndDropsCoal()
    {
        // Spreading is switched off, yet the wall's fire must still ignite the wood wall 2 m away
        // and wear the stone one at -2 m, with spread damage set to 2.
        Set(Plugin.FireSpreadsConfig, false);
        Set(Plugin.FireSpreadDamageConfig, 2f);
        GameObject wall = Spawn("woodwall", 0f), wood = Spawn("woodwall", 2f), stone = Spawn("stone_wall_1x1", -2f);
        Burn(wall);
        Assert.True(Burning(wall));
        // The second argument is the frame step, as Steps below passes its deltaTime there.
        Engine.Run(46f, 0.5f);
        Assert.True(Burning(wood));
        Assert.True(Health(stone) < stone.GetComponent<WearNTear>().m_health);
        // Repairing a burning piece must put its fire out.
        wall.GetComponent<WearNTear>().RPC_Repair(0L);
        Assert.False(Burning(wall));
        // With coal drops enabled, a 1000 fire hit destroys the wood wall at once, and its
        // resources come back as coal, not wood.
        Set(Plugin.BurningDropsCoalConfig, true);
        Hit(wood, fire: 1000f);
        Assert.True(wood == null);
        Assert.NotEmpty(Live("Coal"));
        Assert.Empty(Live("Wood"));
        // a piece without wear keeps its own drops
        Piece bare = new GameObject("bare").AddComponent<Piece>();
        bare.m_resources = new[] { new Piece.Requirement { m_resItem = ZNetScene.instance.GetPrefab("Wood").GetComponent<ItemDrop>() } };
        bare.DropResources();
        Assert.NotEmpty(Live("Wood"));
    }

    [Fact]
    public void FireReachesOnlyWithinSpreadDistanceAndRainPutsItOutByProbability()
    {
        Set(Plugin.FireSpreadDamageConfig, 30f);
        Set(Plugin.RainExtinguishesProbabilityConfig, 0f);
        // Beech1's fire bounds are 2 m wide: 2.2 m away leaves a gap of 0.2 m, 2.5 m one of 0.5 m
        GameObject tree = Spawn("Beech1", 0f), near = Spawn("Beech1", 2.2f), far = Spawn("Beech1", -2.5f);
        Ignite(tree);
        Engine.Run(3f);
        Assert.True(Burning(near));
        Assert.Equal(MaxResist, Resist(far));
        // With rain's probability at 0 the tree keeps burning through a second of rain; at 1 the
        // fire is out within half a second.
        Rain();
        Engine.Run(1f);
        Assert.True(Burning(tree));
        Set(Plugin.RainExtinguishesProbabilityConfig, 1f);
        Engine.Run(0.5f);
        Assert.False(Burning(tree));
    }

    [Fact]
    public void SavedFireBurnsAgainAfterLateInitAndCharredLookStays()
    {
        GameObject tree = Spawn("Beech1", 0f);
        Burn(tree);
        float health = Health(tree);
        // Reload destroys the tree and rebuilds it from its ZDO, so the fire has to come back from
        // saved state: no damage in the first 9 s, health falling by 11 s.
        tree = Host.Reload(tree);
        Engine.Run(9f);
        Assert.Equal(health, Health(tree));
        Engine.Run(2f);
        Assert.True(Health(tree) < health);
        // A hit at the negative fire tier puts the fire out, and after another reload the model's
        // material must still have emission on, so the charred look is saved too.
        Hit(tree, tier: -Plugin.FireToolTier);
        Assert.False(Burning(tree));
        tree = Host.Reload(tree);
        Assert.True(tree.transform.Find("model").GetComponent<Renderer>().material.IsKeywordEnabled("_EMISSION"));
    }

    [Fact]
    public void VisualDebugDrawsTheFireBounds()
    {
        GameObject plain = Spawn("Beech1", 10f), tree = Spawn("Beech1", 0f);
        // Only direct children whose names start with DebugLineRenderer count as debug lines.
        IEnumerable<Transform> Lines(GameObject go) => go.transform.Cast<Transform>().Where(t => t.name.StartsWith("DebugLineRenderer"));
        Burn(plain);
        // plain was burnt while visual debug was off, so it must have no lines; tree, burnt after
        // switching it on, gets exactly one line with 16 points.
        Assert.Empty(Lines(plain));
        Set(Plugin.VisualDebugConfig, true);
        Burn(tree);
        Assert.Equal(16, Lines(tree).Single().GetComponent<LineRenderer>().positionCount);
    }

    [Fact]
    public void FlamesShedAndRegainDetailStepByStepAroundTargetFps()
    {
        GameObject wall = Spawn("woodwall", 0f);
        Burn(wall);
        Transform fire = wall.transform.Find("bid_fire"), particles = fire.Find("Particles");
        Transform[] parts = { fire.Find("Point light"), fire.Find("SmokeSpawner"), particles.Find("smoke (1)"), particles.Find("sparcs (1)"), particles.Find("flare") };
        List<int> Steps(float deltaTime)
        {
            // Records the number of active parts after each second, adding it only when it differs
            // from the last one, so the list holds the distinct levels in the order they occurred.
            var on = new List<int>();
            for (int second = 0; second < 60; second++)
            {
                Engine.Run(1f, deltaTime);
                int count = parts.Count(p => p.gameObject.activeSelf);
                if (on.Count == 0 || on[^1] != count)
                    on.Add(count);
            }

            return on;
        }

        // At 10 fps the parts switch off one at a time, 5 to 4 already in the first second, down
        // to 0; at 60 fps they return one at a time up to all 5. SkipWhile drops leading zeros.
        Assert.Equal(new[] { 4, 3, 2, 1, 0 }, Steps(0.1f).SkipWhile(n => n == 0));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Steps(1f / 60f).SkipWhile(n => n == 0));
        // Sound is not among the parts that are shed.
        Assert.True(fire.Find("SFX").gameObject.activeSelf);
    }

    [Fact]
    public void FireAndLightningCountByTheirConfigOrTheFireTier()
    {
        Set(Plugin.FireDamageCausesBurningConfig, false);
        Set(Plugin.LightningDamageCausesBurningConfig, false);
        GameObject tree = Spawn("Beech1", 0f);
        bool Lowers(float fire, float lightning, int tier = 0)
        {
            float before = Resist(tree);
            Hit(tree, fire, lightning, tier);
            return Resist(tree) < before;
        }

        // With both config switches off, 10 fire or 10 lightning alone leaves the value alone,
        // while either at the fire tier lowers it; each switch then makes only its own damage type
        // count, shown with 5.
        Assert.False(Lowers(10f, 0f));
        Assert.False(Lowers(0f, 10f));
        Assert.True(Lowers(10f, 0f, Plugin.FireToolTier));
        Assert.True(Lowers(0f, 10f, Plugin.FireToolTier));
        Set(Plugin.FireDamageCausesBurningConfig, true);
        Assert.True(Lowers(5f, 0f));
        Assert.False(Lowers(0f, 5f));
        Set(Plugin.FireDamageCausesBurningConfig, false);
        Set(Plugin.LightningDamageCausesBurningConfig, true);
        Assert.True(Lowers(0f, 5f));
        Assert.False(Lowers(5f, 0f));
    }

    [Fact]
    public void SmallFireHitIgnitesAtOnceDuringAnEventImmediateFire()
    {
        GameObject tree = Spawn("Beech1", 0f), wall = Spawn("woodwall", 10f), other = Spawn("Beech1", 20f);
        // During the surtlings event a fire hit of 1 ignites a tree and a wall at once; after the
        // event is cleared, the same hit only lowers the value without igniting.
        RandEventSystem.instance.SetRandomEvent(new RandomEvent { m_name = "surtlings" }, Vector3.zero);
        Hit(tree, fire: 1f);
        Hit(wall, fire: 1f);
        Assert.True(Burning(tree));
        Assert.True(Burning(wall));
        RandEventSystem.instance.m_randomEvent = null;
        Hit(other, fire: 1f);
        Assert.False(Burning(other));
        Assert.True(Resist(other) < MaxResist);
    }

    [Fact]
    public void NoFireStartsAtMaxBurningPieces()
    {
        // With a limit of 1 and one tree already burning, a full Burn leaves the second tree
        // untouched; raising the limit to 2 lets the same Burn ignite it.
        Set(Plugin.MaxBurningPiecesConfig, 1);
        GameObject burning = Spawn("Beech1", 0f), tree = Spawn("Beech1", 10f);
        Ignite(burning);
        Burn(tree);
        Assert.Equal(MaxResist, Resist(tree));
        Set(Plugin.MaxBurningPiecesConfig, 2);
        Burn(tree);
        Assert.True(Burning(tree));
    }

    [Fact]
    public void OneFrameTakesCalculationBatchSizeBurningObjects()
    {
        // With a batch size of 1, the first frame in which any of the three burning trees loses
        // health must hurt only one of them.
        Set(Plugin.CalculationBatchSizeConfig, 1);
        GameObject[] trees = { Spawn("Beech1", 0f), Spawn("Beech1", 10f), Spawn("Beech1", 20f) };
        foreach (GameObject tree in trees)
            Ignite(tree);
        // The TreeBase's m_health serves as each tree's starting health.
        int Burnt() => trees.Count(t => Health(t) < t.GetComponent<TreeBase>().m_health);
        RunUntil(() => Burnt() > 0);
        Assert.Equal(1, Burnt());
    }

    [Fact]
    public void FireSpreadsFasterUpward()
    {
        Set(Plugin.FireSpreadDamageConfig, 10f);
        // above stands 10.5 m straight up and beside 2.2 m to the side.
        GameObject tree = Spawn("Beech1", 0f), beside = Spawn("Beech1", 2.2f), above = Spawn("Beech1", 0f, y: 10.5f);
        Ignite(tree);
        Engine.Run(1f);
        // The drop in value of the tree above, divided by the drop beside, must equal the upward
        // multiplier to two decimal places.
        Assert.Equal(Plugin.UpwardSpreadMultiplierConfig.Value, (MaxResist - Resist(above)) / (MaxResist - Resist(beside)), 2);
    }

    [Fact]
    public void RainSparesACoveredBurningPiece()
    {
        Set(Plugin.RainExtinguishesProbabilityConfig, 1f);
        Set(Plugin.RainExtinguishesCoveredProbabilityConfig, 0f);
        GameObject covered = Spawn("woodwall", 0f), open = Spawn("woodwall", 10f);
        // A wall 2.1 m above the first one covers it from the rain.
        Spawn("woodwall", 0f, y: 2.1f);
        Burn(covered);
        Burn(open);
        Rain();
        Engine.Run(1f);
        // Open rain probability 1 puts out the open wall, while covered probability 0 spares the
        // one under the roof.
        Assert.True(Burning(covered));
        Assert.False(Burning(open));
    }

    [Fact]
    public void WetWeatherSlowsTheBurnAndWindSpeedsIt()
    {
        Set(Plugin.FireDamageConfig, 10f);
        Set(Plugin.RainExtinguishesProbabilityConfig, 0f);
        GameObject tree = Spawn("Beech1", 0f);
        Burn(tree);
        // Health lost over 2 s, with the fire kept alight because rain's probability is 0.
        float Loss()
        {
            float health = Health(tree);
            Engine.Run(2f);
            return health - Health(tree);
        }

        float dry = Loss();
        Rain();
        float rain = Loss();
        // Snow sets no m_isWet, yet it must slow the burn by the same factor as rain.
        EnvMan.instance.m_currentEnv = new EnvSetup { m_name = "Snow" };
        float snow = Loss();
        EnvMan.instance.m_currentEnv = new EnvSetup { m_name = "Clear" };
        EnvMan.instance.m_windIntensity = 1f;
        float wind = Loss();
        // Each result is a ratio to the dry loss, so the factors are checked within 0.05 whatever
        // the base damage is.
        Assert.Equal(Plugin.ReducedWetFactorConfig.Value, rain / dry, 0.05);
        Assert.Equal(Plugin.ReducedWetFactorConfig.Value, snow / dry, 0.05);
        Assert.Equal(Plugin.IncreasedWindFactorConfig.Value, wind / dry, 0.05);
    }

    [Fact]
    public void TreeBelowStopBurningHealthGoesOut()
    {
        GameObject tree = Spawn("Beech1", 0f);
        Burn(tree);
        // Fraction of full health left after the hit; if the tree had 300 of 400, part is 0.75, so
        // a limit of 0.70 keeps it burning and 0.80 puts it out.
        float part = Health(tree) / tree.GetComponent<TreeBase>().m_health;
        Set(Plugin.StopBurningConfig, part - 0.05f);
        Engine.Run(0.5f);
        Assert.True(Burning(tree));
        Set(Plugin.StopBurningConfig, part + 0.05f);
        Engine.Run(0.5f);
        Assert.False(Burning(tree));
    }

    [Fact]
    public void FireplaceSpreadsOnlyWhileSpreadFromFireplaces()
    {
        ZDO pit = Spawn("fire_pit", 0f).GetComponent<ZNetView>().GetZDO();
        // The tree stands 1.5 m from the fire pit, so only the fireplace switch decides whether it
        // takes spread damage.
        GameObject tree = Spawn("Beech1", 1.5f);
        Set(Plugin.SpreadFromFireplaceConfig, false);
        Engine.Run(1f);
        Assert.Equal(MaxResist, Resist(tree));
        Set(Plugin.SpreadFromFireplaceConfig, true);
        Engine.Run(1f);
        Assert.True(Resist(tree) < MaxResist);
        // out of fuel a long while, then lit again: the first frame spreads one frame's worth
        pit.Set(ZDOVars.s_fuel, 0f);
        Engine.Run(100f, 1f);
        pit.Set(ZDOVars.s_fuel, 1f);
        Engine.Frame();
        Assert.False(Burning(tree));
    }

    [Fact]
    public void GetScalerPicksTheScalerOfThePrefabKind()
    {
        // Each prefab kind maps to its own scaler: log, half log, tree, wear-and-tear piece and
        // plain destructible.
        foreach ((string name, Type type) in new[] { ("beech_log", typeof(ScalerTreeLog)), ("beech_log_half", typeof(ScalerTreeLogHalf)),
                     ("Beech1", typeof(ScalerTreeBase)), ("woodwall", typeof(ScalerWNT)), ("Beech_Stub", typeof(ScalerDestructible)) })
            Assert.IsType(type, Scaler.GetScaler(ZNetScene.instance.GetPrefab(name), FireController.m_allBounds[name]));
    }

    [Fact]
    public void ScaleTextureResamplesBilinearlyToTheNewSize()
    {
        var source = new Texture2D(2, 2);
        source.SetPixels(new[] { Color.red, Color.blue, Color.black, Color.white });
        source.Apply();
        Texture2D scaled = Scaler.ScaleTexture(source, 4, 4);
        Assert.Equal((4, 4), (scaled.width, scaled.height));
        // every other pixel falls on a source pixel's centre; the one between blends its two neighbours
        Assert.True(scaled.GetPixel(1, 1) == Color.red && scaled.GetPixel(3, 1) == Color.blue);
        Assert.True(scaled.GetPixel(1, 3) == Color.black && scaled.GetPixel(3, 3) == Color.white);
        // (2,1) lies halfway between red at (1,1) and blue at (3,1): half of (1,0,0) plus half of
        // (0,0,1) gives (0.5,0,0.5), with alpha 1 from both.
        Assert.True(scaled.GetPixel(2, 1) == new Color(0.5f, 0f, 0.5f));
    }

    [Fact]
    public void CombinedBoundsNarrowTreesAndWidenSmallFirs()
    {
        // Set in try/finally so the flag is reset even when an assertion throws.
        GameObject.s_creatingPrefabs = true;
        try
        {
            Vector3 Extents(string name, bool tree)
            {
                var go = new GameObject(name);
                if (tree)
                    go.AddComponent<TreeBase>();
                // The same 4×10×4 box at height 5 that Beech1's model gets.
                Prefabs.Model(go, new Vector3(4f, 10f, 4f), 5f);
                return Plugin.CalculateCombinedBounds(go.transform).extents;
            }

            // A name that is neither a tree nor a small fir gives the unchanged bounds, e.g.
            // (2,5,2); Beech1 then gives (1,5,1), Oak1 (1.4,5,1.4) and FirTree_small (2.4,6,2.4).
            Vector3 plain = Extents("Rock", false);
            Assert.True(Extents("Beech1", true) == Vector3.Scale(plain, new Vector3(0.5f, 1f, 0.5f)));
            Assert.True(Extents("Oak1", true) == Vector3.Scale(plain, new Vector3(0.7f, 1f, 0.7f)));
            Assert.True(Extents("FirTree_small", false) == plain * 1.2f);
        }
        finally
        {
            GameObject.s_creatingPrefabs = false;
        }
    }

    [Fact]
    public void Parse2ListTrimsAndDropsBlanks()
    {
        // Splits on commas, trims each part and leaves out empty ones, so the double comma adds no
        // entry.
        Assert.Equal(new[] { "a", "b", "c" }, Plugin.Parse2List(" a, b,,c "));
    }
}
