using System;
using System.IO.IsolatedStorage;

namespace TalteVan
{
	public partial class TalteVan
	{
		/// <summary>
		/// Writes the running game to the record "rsav", next to the options in "ropt". Layout, all
		/// big-endian: mode (short), single-dropper flag, the gameData progress, then 30 dials of
		/// 14 bytes each. The mode comes first, because game_CheckForSaveGame reads it from there.
		/// </summary>
		public void game_SaveGame()
		{
			be_newArray();
			be_writeShort(g_gameMode);
			be_writeBoolean(g_inSingleDropperMode);
			be_writeInt(gameData.score);
			be_writeInt(gameData.roundScore);
			be_writeShort(gameData.multi);
			be_writeShort(gameData.ballsInPool);
			be_writeShort(gameData.ballsShownInPool);
			be_writeInt(gameData.dropDelay);
			be_writeInt(gameData.timedModeTimer);
			be_writeByte(gameData.turnDirection);
			be_writeByte(gameData.storyStage);
			be_writeByte(gameData.storyDialStage);
			be_writeByte(gameData.triggerKeyDial);
			be_writeBoolean(gameData.iskeyDialIntroDone);
			be_writeByte(gameData.chainReactionsInARow);
			be_writeBoolean(gameData.beatenPreviousScore);
			be_writeBoolean(gameData.flipTestRoot);
			be_writeInt(gameData.statPathsMade);
			be_writeInt(gameData.statHighestMulti);
			be_writeInt(gameData.statDialsDestroyed);
			be_writeInt(gameData.statDroplitz);
			be_writeInt(gameData.statClears);
			be_writeInt(gameData.statPathsMadeInStage);
			for (int i = 0; i < 30; i++)
			{
				be_writeByte(g_dialArray[i].type);
				be_writeByte(g_dialArray[i].direction);
				be_writeInt(g_dialArray[i].rotation);
				be_writeInt(g_dialArray[i].timer);
				be_writeBoolean(g_dialArray[i].turningCCW);
				be_writeBoolean(g_dialArray[i].locked);
				be_writeBoolean(g_dialArray[i].isKeyDial);
				be_writeBoolean(g_dialArray[i].canRemove);
			}
			cyrerio_saveData("rsav", be_getByteArray());
			be_close();
		}

		/// <summary>
		/// Reads "rsav" back in the order game_SaveGame wrote it. It runs after game_SetupAllDials,
		/// so the dials keep the row, column and drop-in values that the setup just gave them and
		/// take their type, direction and state from the record. The mode is restored here, and
		/// the caller then picks the single-dropper rule by it.
		/// </summary>
		public void game_LoadGame()
		{
			sbyte[] data = cyrerio_loadData("rsav");
			if (data == null)
			{
				return;
			}
			ByteInput bi = byte_array_createInput(data);
			g_gameMode = (short)((bi.pos += 2) <= bi.limit || p_bi_fillbuf_rev(bi, 2) ? bi.buf[bi.pos - 2] << 8 | bi.buf[bi.pos - 1] & 255 : -1);
			g_inSingleDropperMode = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
			gameData.score = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.roundScore = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.multi = (short)((bi.pos += 2) <= bi.limit || p_bi_fillbuf_rev(bi, 2) ? bi.buf[bi.pos - 2] << 8 | bi.buf[bi.pos - 1] & 255 : -1);
			gameData.ballsInPool = (short)((bi.pos += 2) <= bi.limit || p_bi_fillbuf_rev(bi, 2) ? bi.buf[bi.pos - 2] << 8 | bi.buf[bi.pos - 1] & 255 : -1);
			gameData.ballsShownInPool = (short)((bi.pos += 2) <= bi.limit || p_bi_fillbuf_rev(bi, 2) ? bi.buf[bi.pos - 2] << 8 | bi.buf[bi.pos - 1] & 255 : -1);
			gameData.dropDelay = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.timedModeTimer = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.turnDirection = (sbyte)((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1);
			gameData.storyStage = (sbyte)((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1);
			gameData.storyDialStage = (sbyte)((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1);
			gameData.triggerKeyDial = (sbyte)((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1);
			gameData.iskeyDialIntroDone = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
			gameData.chainReactionsInARow = (sbyte)((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1);
			gameData.beatenPreviousScore = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
			gameData.flipTestRoot = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
			gameData.statPathsMade = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.statHighestMulti = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.statDialsDestroyed = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.statDroplitz = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.statClears = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			gameData.statPathsMadeInStage = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
			for (int i = 0; i < 30; i++)
			{
				g_dialArray[i].type = (sbyte)((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1);
				g_dialArray[i].direction = (bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : -1;
				g_dialArray[i].rotation = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
				g_dialArray[i].timer = (bi.pos += 4) <= bi.limit || p_bi_fillbuf_rev(bi, 4) ? bi.buf[bi.pos - 4] << 24 | (bi.buf[bi.pos - 3] & 255) << 16 | (bi.buf[bi.pos - 2] & 255) << 8 | bi.buf[bi.pos - 1] & 255 : -1;
				g_dialArray[i].turningCCW = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
				g_dialArray[i].locked = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
				g_dialArray[i].isKeyDial = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
				g_dialArray[i].canRemove = ((bi.pos += 1) <= bi.limit || p_bi_fillbuf_rev(bi, 1) ? bi.buf[bi.pos - 1] : 0) != 0;
			}
			p_bi_free(bi);
		}

		/// <summary>
		/// Deletes "rsav". When no game was saved there is nothing to delete, and nothing happens.
		/// </summary>
		public void game_EraseSaveGame()
		{
			if (IsolatedStorageFile.GetUserStoreForApplication().FileExists("rsav"))
			{
				cyrerio_eraseData("rsav");
			}
		}

		/// <summary>
		/// Shows Continue, and the new-game element in place of play, when a saved game exists;
		/// otherwise hides them, with the same entries game_DecideContinueAfterExit writes. As
		/// there, a timed game (mode 207, the first two bytes of the record) is not offered.
		/// </summary>
		public void game_CheckForSaveGame()
		{
			sbyte[] data = cyrerio_loadData("rsav");
			if (data != null && (data[0] << 8 | data[1] & 255) != 207)
			{
				p_indexTable2[2765] = 0;
				p_indexTable2[2769] = 2;
				p_indexTable2[2885] = 0;
				p_indexTable2[2886] = p_indexTable2[2770];
			}
			else
			{
				p_indexTable2[2765] = 2;
				p_indexTable2[2769] = 0;
				p_indexTable2[2885] = 2;
			}
		}
	}
}
