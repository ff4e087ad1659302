/*
 * Smoke test of the whole start: the menu loads with its loading panel hidden. Then, with the
 * tutorial and first mission marked done, the Game scene runs ten seconds with traffic moving and
 * the player at full health.
 */
using System.Linq;
using Controllers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartTests : SceneTest
    {
        [Fact]
        public void MenuLoadsThenTheGameRunsWithTrafficAndTheInfoPanel()
        {
            Load("Menu");
            Assert.Equal("Menu", Engine.ActiveScene);
            var loadingPanel = (GameObject)Example.SceneBuilder.Get(Find<Managers.MenuManager>(), "loadingPanel");
            Assert.False(loadingPanel.activeSelf);

            PlayerPrefs.SetInt("Tutor", 1);
            PlayerPrefs.SetInt("CurrentMission", 1);
            Press("LoadingManager.LoadSceneAsync", "Game");
            Assert.Equal("Game", Engine.ActiveScene);
            Run(10);

            // Traffic counts as moving when at least one car's rigidbody goes faster than 1 m/s.
            var moving = Object.FindObjectsOfType<CarController>().Count(c => c.GetComponent<Rigidbody>().velocity.magnitude > 1f);
            Assert.True(moving > 0);
            Assert.Equal("1.00", GameObject.Find("GameCanvas/InfoPanel/HealthFill").GetComponent<Image>().fillAmount.ToString("0.00"));
            Assert.Equal(PlayerController.instance.HealthMax, (int)PlayerController.instance.Health);
        }
    }
}
