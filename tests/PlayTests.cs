using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
	static T[] All<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.transform.root.name.EndsWith("(Clone)")).ToArray();

	static AIAngel[] Units(string label) => All<AIAngel>().Where(u => u.m_label == label).ToArray();

	static bool ShootAt(AIAngel unit, Func<bool> done, float seconds = 4f)
	{
		return Play.Until(() => { Play.Aim(unit.m_critical.GetCenter()); return done(); }, seconds, "shoot");
	}

	static AIAngel[] Run(string label, int count)
	{
		Play.Start();
		Play.Launch();
		Assert.True(Play.Until(() => Units(label).Length == count, 3f), Play.Text);
		return Units(label);
	}

	// Keyboard steers and thrusts, the camera follows, the cursor follows the aim; the mouse steers toward the cursor.
	[Fact]
	public void Flight()
	{
		Play.Start();
		Play.Launch();
		var p = Scene.player;
		var cam = Camera.main.transform.position;
		Play.Seconds(1.5f, "thrust", "keyboardX=1");
		Assert.True(p.forward.x > 0.7f && p.position.x > 5f && Mathf.Abs(p.position.y) < 0.5f, p.position + " " + p.forward);
		Assert.True(Camera.main.transform.position.x > cam.x + 3f, "camera stayed");
		Assert.True(Scene.input.m_cursor.active && (Scene.input.m_cursor.transform.position - p.position - p.aimDir * 40f).magnitude < 1f);
		var target = p.position + new Vector3(-30f, 0f, 30f);
		Play.Aim(target);
		Play.Frames(1);
		Assert.True(InputController.mouseActive && (Scene.input.m_cursor.transform.position - target).magnitude < 1f);
		Play.Seconds(2f, "thrust");
		Assert.True(p.forward.x < -0.3f, p.forward.ToString());
		p.BodyEnabled(null);
		p.OnInput(target, Vector3.zero, true, false);
		Assert.True((p.aimPos - target).magnitude < 1f, "input without a body");
	}

	// The player's bullets hit a jet's critical (accuracy counted); a miner's mine detonates on the player.
	[Fact]
	public void WeaponsAndTargeting()
	{
		var jet = Run("JET", 2)[0];
		Assert.True(ShootAt(jet, () => jet.m_critical.m_health < 2f), "no hit");
		Assert.True(GameManager.shotsImpacted > 0 && GameManager.shotsFired >= GameManager.shotsImpacted);
		Scene.miners.gameObject.SetActive(true);
		Mine mine = null;
		Assert.True(Play.Until(() => (mine = All<Mine>().FirstOrDefault(m => m.m_impact.activeSelf)) != null, 10f), "no detonation");
		Assert.True((mine.transform.position - Scene.player.position).magnitude < 4f && !mine.m_mesh.activeSelf, mine.transform.position + " " + Scene.player.position);
	}

	// Shots wreck the raptor's critical (hull down, section off, unit alive), then kill a jet (dead, explosion, tumble).
	[Fact]
	public void Damage()
	{
		var jet = Run("JET", 2)[0];
		Assert.True(Play.Until(() => Units("RAPTOR").Length == 1, 2f));
		var raptor = Units("RAPTOR")[0];
		Assert.True(ShootAt(raptor, () => raptor.m_hull < 2), "raptor not wrecked");
		Assert.True(raptor.isAlive && !raptor.m_critical.gameObject.activeSelf);
		Assert.True(ShootAt(jet, () => jet.isDead), "jet alive");
		var explosion = jet.GetComponentInChildren<UnitBody>().m_onDeath;
		Assert.True(explosion.activeSelf && jet.m_body.useGravity && !jet.m_critical.gameObject.activeSelf);
	}

	// NEW WAVE lines, then SCORE, COMBO and +N lines as jets die; kills counted by label.
	[Fact]
	public void Scoring()
	{
		var jets = Run("JET", 2);
		Assert.True(Play.Shows("NEW WAVE") && Play.Shows("2 JETS") && Play.Shows("1 RAPTOR"), Play.Text);
		Assert.True(Play.Until(() => !Play.Shows("NEW WAVE"), 4f));
		Assert.True(ShootAt(jets[0], () => jets[0].isDead));
		Assert.True(Play.Shows("SCORE") && Play.Lines.Contains("1") && Play.Lines.Contains("+1"), Play.Text);
		Assert.True(ShootAt(jets[1], () => jets[1].isDead));
		Assert.Equal(3, GameManager.score);
		Assert.True(Play.Lines.Contains("3") && Play.Shows("COMBO") && Play.Lines.Contains("2X") && Play.Lines.Contains("+2"), Play.Text);
		Assert.Equal(2, Scene.game.m_count.First(c => c.label == "JET").killed);
	}

	// The wave releases one wing a second; a wing spawns independent copies (own criticals and weapons) ahead of the player.
	[Fact]
	public void Waves()
	{
		var jets = Run("JET", 2);
		float t = Time.time;
		Assert.Empty(Units("RAPTOR"));
		Assert.True(Play.Until(() => Units("RAPTOR").Length == 1, 2f));
		Assert.InRange(Time.time - t, 0.9f, 1.1f);
		Assert.False(Scene.jets.gameObject.activeSelf);
		Assert.True(jets[0].m_critical != jets[1].m_critical && jets[0].m_weapon != jets[1].m_weapon);
		Assert.True(jets.All(j => j.m_critical.m_unit == j && j.m_weapon.m_unit == j && j.m_critical.transform.root == j.transform && j.m_target == Scene.player));
		Assert.True(jets.All(j => j.position.z > Scene.player.position.z + 40f));
		jets[0].m_critical.OnDamage(Scene.player, 1f, 0);
		Assert.True(jets[0].m_critical.m_health < 2f && jets[1].m_critical.m_health == 2f);
		Assert.Equal(2f, Scene.jets.GetComponentInChildren<Critical>(true).m_health);
		var endless = Scene.rankWave.m_target.GetComponent<Wave>().m_target.GetComponent<WaveEndless>();
		endless.m_inheritScore = false;
		endless.m_score = 20;
		endless.gameObject.SetActive(true);
		Assert.True(Play.Until(() => Play.Shows("2 SCORPIONS"), 2f) && Play.Shows("6 JETS") && Play.Shows("2 RAPTORS"), Play.Text);
	}

	// Jets take off, close in and hit the player; the carrier's elevator launches a jet on its animation event, then refills.
	[Fact]
	public void Enemies()
	{
		Play.Start();
		Play.Launch();
		Scene.carriers.gameObject.SetActive(true);
		var lift = All<Elevator>().Single();
		var dummy = lift.m_units[0].m_dummy;
		Assert.True(Play.Until(() => !dummy.activeSelf, 3f));
		Assert.Contains(Units("JET"), j => (j.position - lift.transform.position).magnitude < 3f);
		Assert.True(Play.Until(() => Scene.body.m_critical.m_health < 30f, 5f), "player not hit");
		Assert.True(Play.Until(() => dummy.activeSelf, 3f), "no refill");
		var jet = Run("JET", 2)[0];
		jet.m_target = null;
		jet.m_engageRange = 0f;
		Play.Seconds(1.5f);
		jet.m_target = Scene.player;
		Play.Seconds(1f);
		Assert.False(jet.hasFired, "fired out of range");
	}

	// Scoring counts down "UPGRADE IN", then "UPGRADING", the section brings the new body (hull, mass) and "UPGRADED".
	[Fact]
	public void Upgrade()
	{
		Play.Start();
		Scene.body.m_scoreLeftToUpgrade = 2;
		Play.Launch();
		Assert.True(Play.Until(() => Units("JET").Length == 2, 3f));
		var jets = Units("JET");
		Assert.True(ShootAt(jets[0], () => jets[0].isDead));
		Assert.True(Play.Shows("UPGRADE IN") && Play.Lines.Contains("1"), Play.Text);
		Assert.True(ShootAt(jets[1], () => jets[1].isDead));
		Assert.True(Play.Until(() => Play.Shows("UPGRADING"), 1f), Play.Text);
		Assert.True(Play.Until(() => Play.Shows("UPGRADED"), 3f), Play.Text);
		Assert.True(Play.Shows("MK II") && Scene.upgradeBody.gameObject.activeSelf && !Scene.body.gameObject.activeSelf, Play.Text);
		Assert.True(Scene.player.m_hull == 3 && Scene.player.m_body.mass == 2f && Scene.player.upgraded == 1);
	}

	// Flying into the beacon fires its event (ACCURACY) and hides it; flying past the range warns once.
	[Fact]
	public void Triggers()
	{
		Play.Start();
		Play.Launch();
		Assert.True(Play.Until(() => !Scene.beacon.gameObject.activeSelf, 8f, "thrust"), "beacon not reached");
		Assert.True(Play.Until(() => Play.Shows("ACCURACY"), 0.5f), Play.Text);
		Assert.True(Play.Until(() => Play.Shows("RETURN TO THE COMBAT ZONE"), 15f, "thrust"), Play.Text);
	}

	// F2 switches map and fog; far sections are culled; the fan spins; off-screen arrow, reticle and facing.
	[Fact]
	public void World()
	{
		Play.Start();
		var maps = Scene.game.m_maps;
		Assert.True(maps[0].activeSelf != maps[1].activeSelf);
		int map = maps[0].activeSelf ? 0 : 1;
		Play.Launch();
		Play.Press("F2");
		Assert.True(maps[1 - map].activeSelf && !maps[map].activeSelf);
		Assert.Equal(maps[1 - map].GetComponent<Map>().m_fogColor, RenderSettings.fogColor);
		var sections = maps[1 - map].GetComponentsInChildren<MapSection>();
		Assert.True(sections[0].m_mesh.enabled && !sections[1].m_mesh.enabled);
		var blades = Scene.beacon.GetComponent<Fan>().m_fans[0];
		var spin = blades.localRotation;
		var cc = Scene.player.GetComponent<ClientControls>();
		Play.Until(() => Units("RAPTOR").Length > 0, 3f);
		Assert.NotEqual(spin, blades.localRotation);
		Play.Frames(2);
		Assert.True(cc.m_arrowMesh.enabled && cc.m_targetReticle.enabled, "arrow/reticle");
		Scene.beacon.gameObject.SetActive(false);
		Play.Seconds(1f, "thrust", "keyboardX=1");
		Scene.beacon.gameObject.SetActive(true);
		var away = -Scene.player.position.normalized;
		Assert.True(Vector3.Dot(Scene.beacon.transform.forward, new Vector3(away.x, 0f, away.z).normalized) > 0.99f);
	}

	// Rule: Weapon.actionTime; one pull fires a magazine, waits the cycle, fires the second and stops for the reload within it.
	[Fact]
	public void WeaponActionTime()
	{
		Play.Start();
		Play.Launch();
		var gun = Scene.body.m_weapon;
		Assert.Equal(10 * 0.1f * 2 + 0.3f + 0.5f, gun.actionTime, 4);
		Assert.Equal(3 * 0.2f + 2f, gun.m_next.actionTime, 4);
		Play.Frames(1, "shoot");
		Play.Seconds(1.1f);
		Assert.Equal(10, GameManager.shotsFired);
		Play.Seconds(0.25f);
		Assert.InRange(GameManager.shotsFired, 11, 12);
		Play.Seconds(gun.actionTime - 1.35f);
		Assert.Equal(20, GameManager.shotsFired);
		Play.Seconds(1f);
		Assert.Equal(20, GameManager.shotsFired);
	}

	// Rule: Critical regen: normal restores 5 s after a hit, onTriggerHold waits while firing, disabled never restores.
	[Fact]
	public void CriticalRegen()
	{
		Play.Start();
		Scene.firstWave.m_wings = new Wing[0];
		Play.Launch();
		var own = Scene.body.m_critical;
		own.OnDamage(null, 5f, 0);
		Play.Frames(1, "shoot");
		Play.Seconds(2.5f);
		Assert.Equal(25f, own.m_health);
		Play.Seconds(1.1f);
		Assert.Equal(30f, own.m_health);
		Scene.jets.gameObject.SetActive(true);
		var jets = Units("JET");
		jets[1].m_critical.m_regenMode = Critical.RegenMode.disabled;
		foreach (var j in jets)
			j.m_critical.OnDamage(Scene.player, 1f, 0);
		Play.Seconds(4.8f);
		Assert.True(jets.All(j => j.m_critical.m_health == 1f));
		Play.Seconds(0.3f);
		Assert.Equal(2f, jets[0].m_critical.m_health);
		Assert.Equal(1f, jets[1].m_critical.m_health);
	}

	// Rule: OnWreck/OnDeath count once; OnKill scores m_score * (1 + combo), non-client kills score nothing, the combo ends with "OVER".
	[Fact]
	public void KillRules()
	{
		var jets = Run("JET", 2);
		Assert.True(Play.Until(() => Units("RAPTOR").Length == 1 && !Play.Shows("NEW WAVE"), 4f));
		var raptor = Units("RAPTOR")[0];
		var p = Scene.player;
		jets[0].OnWreck(1, p, 0);
		jets[0].OnWreck(1, p, 0);
		Assert.True(GameManager.score == 1 && jets[0].m_hull == 0);
		raptor.OnWreck(1, p, 0);
		Assert.True(GameManager.score == 1 && raptor.isAlive);
		raptor.OnWreck(1, p, 0);
		Assert.Equal(1 + 2 * 2, GameManager.score);
		jets[1].OnWreck(1, null, 0);
		Assert.Equal(5, GameManager.score);
		Assert.True(Play.Until(() => Play.Lines.Contains("OVER"), 1.5f), Play.Text);
		Assert.Equal(1, Scene.game.m_count.First(c => c.label == "JET").killed);
	}

	// Rule: GetBestTarget returns the last round's pick of EvalTarget (own faction, out of range and dead skipped; aligned wins) and resets.
	[Fact]
	public void TargetRounds()
	{
		var jets = Run("JET", 2);
		Assert.True(Play.Until(() => Units("RAPTOR").Length == 1, 2f));
		var raptor = Units("RAPTOR")[0].m_critical;
		Angel.GetBestTarget(1000f);
		Angel.EvalTarget(Scene.body.m_critical);
		Angel.EvalTarget(jets[0].m_critical);
		Angel.EvalTarget(raptor);
		Angel.EvalTarget(jets[1].m_critical);
		Assert.Same(raptor, Angel.GetBestTarget(1f));
		Assert.Same(raptor, Angel.bestCritical);
		Angel.EvalTarget(jets[0].m_critical);
		Assert.Null(Angel.GetBestTarget(1000f));
		jets[0].OnWreck(1, null, 0);
		Angel.EvalTarget(jets[0].m_critical);
		Angel.EvalTarget(Scene.body.m_critical);
		Assert.Null(Angel.GetBestTarget(1000f));
		Angel.EvalTarget(jets[1].m_critical);
		Assert.Null(Angel.bestCritical);
		Assert.Same(jets[1].m_critical, Angel.GetBestTarget(1000f));
	}

	// Rule: a clear while wings are still due does not chain; waitForBoth chains on time (m_wait after the last wing) or on clear.
	[Fact]
	public void WaveChaining()
	{
		Play.Start();
		Scene.firstWave.m_wait = 3f;
		Play.Launch();
		Wave.Clear();
		Assert.Same(Scene.firstWave, Wave.active);
		Assert.True(Play.Until(() => Units("RAPTOR").Length == 1, 3f));
		float t = Time.time;
		Assert.True(Play.Until(() => Wave.active == Scene.rankWave, 4f));
		Assert.InRange(Time.time - t, 2.9f, 3.1f);
		Assert.False(Scene.firstWave.gameObject.activeSelf);
		Play.Start();
		Play.Launch();
		Assert.True(Play.Until(() => Units("RAPTOR").Length == 1, 3f));
		Wave.Clear();
		Assert.Same(Scene.rankWave, Wave.active);
		Assert.True(Play.Until(() => Play.Shows("BOMBER"), 1.5f), Play.Text);
	}
}
