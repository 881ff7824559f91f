/*
 * Test scene where tapping either the old or the new Evdavio character makes it snort twice.
 */
using Lantevan;
using UnityEngine;

public class TestingScene : SceneBase
{
	public Character evdavioOld;

	public Character evdavioNew;

	public AudioClip snortSFX;

	public override void Start()
	{
		base.Start();
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void InputDown(InputState input)
	{
		base.InputDown(input);
		if (input.entity != null)
		{
			Entity entity = input.entity;
			// The second snort starts 0.2 seconds after the first, so the tap produces a double
			// snort.
			if (entity == evdavioOld || entity == evdavioNew)
			{
				Character evdavio = entity as Character;
				evdavio.PlayAnim(CharacterAnim.Snort, false);
				WaitAndRun(delegate
				{
					evdavio.PlayAnim(CharacterAnim.Snort, false);
				}, 0.2f);
			}
		}
	}
}
