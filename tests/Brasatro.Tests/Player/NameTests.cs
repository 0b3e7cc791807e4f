/*
 * Checks bakers' names: a name typed at start becomes the networked name with runs of spaces
 * collapsed, as "Ana   Pop" becomes "Ana Pop". The local baker has no tag over its head, while a
 * second baker spawned as client 5 without a name shows the fallback name on a tag more than 2 m
 * above it.
 */
using Brasatro.Core;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Player
{
    [Collection("Engine")]
    public sealed class NameTests : System.IDisposable
    {
        public void Dispose() => Solo.End();

        [Fact]
        public void TheSettingsNameIsTheBakersAndOtherBakersShowTheirsOverTheHead()
        {
            var me = Solo.Start("Ana   Pop").GetComponent<PlayerName>();
            Assert.Equal("Ana Pop", me.Name.Value.ToString());
            Assert.Null(me.Tag);

            // Another baker who sent no name: the fallback, shown over his head.
            var other = Object.Instantiate(me.GetComponent<NetworkObject>());
            other.SpawnAsPlayerObject(5);
            var tag = other.GetComponent<PlayerName>().Tag;
            Assert.Equal(PlayerNames.Fallback(5), tag.text);
            Assert.True(tag.transform.position.y > other.transform.position.y + 2f);
        }
    }
}
